using System;
using System.IO;
using System.Reflection;

namespace NORDARIX.Config
{
    /// <summary>
    /// Classe responsável pela configuração.
    /// </summary>
    /// <remarks>Toda mudança realizada na classe, força a alternância do valor do arquivo ini.</remarks>
    public class Configuracoes
    {

        #region Constantes Privadas
        //Sessões do Arquivo
        private const String SESSION_LOG = "LOG";
        private const String SESSION_DEBUG = "DEBUG";
        private const String SESSION_BASEDADOS = "BASE";

        //Chaves do Arquivo
        private const String KEY_LOG_PASTA = "Pasta";
        private const String KEY_LOG_TAM_MAXIMO = "TamMaximo";
        private const String KEY_DEBUG_ATIVO = "Ativo";
        private const String KEY_CAMINHOBASE_DADOS = "BaseDados";



        private const string INI_FILE_NAME = @"Comunicador.ini";
        #endregion

        #region Atributos
        /// <summary>
        /// Atributo que trata dos dados comunicação com o arquivo ini.
        /// </summary>
        private IniFile iniFile;

        #endregion

        #region Propriedades Públicas
        /// <summary>
        /// Propriedade que recebe e lê o caminho onde deve salvar os arquivos de log.
        /// </summary>
        public String CaminhoLog
        {
            get { return iniFile.IniReadValue(SESSION_LOG, KEY_LOG_PASTA, ""); }
            set { iniFile.IniWriteValue(SESSION_LOG, KEY_LOG_PASTA, value); }
        }
        /// <summary>
        /// Propriedade que recebe e lê o tamanho máximo que pode ter o arquivo de log.
        /// </summary>
        /// <remarks>Valor Padrão é 5(Mb)</remarks>
        public Int32 TamMaximoLog
        {
            get { return iniFile.IniReadValue(SESSION_LOG, KEY_LOG_TAM_MAXIMO, 5); }
            set { iniFile.IniWriteValue(SESSION_LOG, KEY_LOG_TAM_MAXIMO, value); }
        }

        /// <summary>
        /// Propriedade que recebe e lê a informação de debug ativo.
        /// </summary>
        public bool DebugAtivo
        {
            get { return iniFile.IniReadValue(SESSION_DEBUG, KEY_DEBUG_ATIVO, false); }
            set { iniFile.IniWriteValue(SESSION_DEBUG, KEY_DEBUG_ATIVO, value); }
        }

        /// <summary>
        /// Propriedade que recebe e lê a informação de debug do caminho da base de dados.
        /// </summary>
        public String CaminhoBaseDados
        {
            // With no key present, this falls back to the executable's folder rather than an empty
            // string.
            get {
                // no caso de não tiver nenhuma chave, retorna para o caminho da pasta atual
                return iniFile.IniReadValue(SESSION_BASEDADOS, KEY_CAMINHOBASE_DADOS, Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)); 
            }
            set {
                iniFile.IniWriteValue(SESSION_BASEDADOS, KEY_CAMINHOBASE_DADOS, value);
            }
        }

        #endregion

        #region Métodos Privados

        /// <summary>
        /// Método privado que realiza a obtenção do caminho do arquivo .ini.
        /// </summary>
        /// <returns> Retorna o caminho com o nome do arquivo .ini</returns>
        private string getIniFilePath()
        {
            // The INI file always sits beside the executable, whatever the current directory is.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\" + INI_FILE_NAME;
        }
        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Método público para Iniciar as configurações no arquivo .ini caso não exista um arquivo ou o mesmo seja inválido.
        /// </summary>
        public void InicializarConfiguracoes()
        {
            // Must run before any property is read, because every property goes through iniFile,
            // which is null until this method or CriarNovoArquivo sets it.
            if (!(File.Exists(this.getIniFilePath())))
            {
                this.CriarNovoArquivo();
                return;
            }
            //Caso contrário cria-se um IniFile para realizar a manipulação do arquivo existente
            iniFile = new IniFile(this.getIniFilePath());
        }

        public override string ToString()
        {
            return "Caminho do Log: " + CaminhoLog + "\r\nTam. máximo do Log: " + TamMaximoLog.ToString() + "MB\r\nDebug Ativo: "
            + (DebugAtivo ? "SIM" : "NÃO");
        }
        #endregion

        #region Métodos de Criação do arquivo .ini

        /// <summary>
        /// Rotina responsável por criação e primeiras inserções do arquivo .ini na pasta de execução do aplicativo.
        /// </summary>
        private void CriarNovoArquivo()
        {
            // The setters below write immediately through IniFile, so creating the file also fills
            // it with the defaults.
            iniFile = new IniFile(this.getIniFilePath());
            //Similar a sequencia de códigos de uma GUI com os parâmetros padrões

            this.CaminhoLog = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            this.TamMaximoLog = 5;
            this.DebugAtivo = false;
            // por padrão, coloca a pasta da base de dados na mesma pasta da aplicação
            this.CaminhoBaseDados = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        }
        #endregion
    }
}
