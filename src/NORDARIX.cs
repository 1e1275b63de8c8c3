/*
 * Acts as the library's COM-visible entry point, implementing IComunicador and reached by the rest
 * of the code through the lazily created singleton Instance. The instance holds configuration,
 * parameters, the event log and the security object. Inicializar must succeed before any device
 * operation. Each guarded operation checks inicializado and, when it is false, records an export
 * error and returns ERR_REP_NAO_INICIADO. Otherwise it creates an operation object and runs its
 * Executar with flags taken from parametros. The biometric template methods skip that check and
 * call the two helper objects held in fields.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using NORDARIX.ActiveX;
using NORDARIX.Config;
using NORDARIX.Defs;
using NORDARIX.ExportacaoDados;
using NORDARIX.LogEventos;
using NORDARIX.Modelo;
using NORDARIX.Operacoes;
using NORDARIX.Utilitarios;

namespace NORDARIX 
{
   /// <summary>
   /// ClassInterfaceType.None makes COM generate no class interface, so COM clients reach the
   /// members through IComunicador.
   /// </summary>
   [ClassInterface(ClassInterfaceType.None)]
    public class Comunicador : IComunicador
    {
        private bool modoWebIncremental;
        private static Comunicador instance = null;
        /// <summary>
        /// Uses the configured database folder, or the running assembly's folder when that is
        /// empty, and names the file after the serial number plus ".xml". parametros is only set by
        /// Inicializar, so calling this earlier throws NullReferenceException.
        /// </summary>
        internal string ObterCaminhoBase() {
            string caminhoDestino = configuracoes.CaminhoBaseDados;
            if (string.IsNullOrEmpty(caminhoDestino))
                caminhoDestino = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            return Util.PutSlash(caminhoDestino) + parametros.NumeroSerie + ".xml";
        }
        /// <summary>
        /// Created on first access without locking. The public constructor can still build other
        /// instances that Instance does not return.
        /// </summary>
        public static NORDARIX.Comunicador Instance {
            get {
                if (instance == null)
                    instance = new NORDARIX.Comunicador();
                return instance;
            }
        }

        private Config.Configuracoes configuracoes;
        private ComunicadorParams parametros;
        public ComunicadorParams Parametros
        {
            get { return parametros; }
        }



        public bool ModoWebIncremental { get => modoWebIncremental; set => modoWebIncremental = value; }

        private LogEventos.Log logEventos;
        public LogEventos.Log LogEventos
        {
            get { return logEventos; }
        }


        private Operacoes.SegurancaCriptografica seguranca;

        public Operacoes.SegurancaCriptografica Seguranca
        {
            get { return seguranca; }
        }

        private string[] args;

        public void SetArgs(string[] args)
        {
            this.args = args;
        }

        /// <summary>
        /// Both helpers are created with the instance and serve the capture and per-user template
        /// methods below.
        /// </summary>
        private Operacoes.cadastramentoBioBRITEZA leitorCAMAUSB = new cadastramentoBioBRITEZA();
        
        private Operacoes.grIndividualBiometria grIndividualBio = new Operacoes.grIndividualBiometria();

       
        public Comunicador()
        {
            inicializado = false;
            // Inicializar replaces this Configuracoes with a newly loaded one.
            configuracoes = new Configuracoes();
            logEventos = new Log();
            seguranca = new Operacoes.SegurancaCriptografica();
            
            string modoSalvamento = "";
            Util.verificaArquivoModoWeb("modoSalvamento", ref modoSalvamento);
            // Incremental mode is on only when the stored "modoSalvamento" value equals
            // "incremental", ignoring case; if the helper leaves the value empty, the mode stays
            // off.
            modoWebIncremental = modoSalvamento.Equals("incremental", System.StringComparison.InvariantCultureIgnoreCase);
        }

        public Configuracoes Configuracoes
        {
            get { return configuracoes; }
        }

        private bool inicializado;
        /// <summary>
        /// Returns RETORNO_OK or an error code and sets inicializado only on full success, so a
        /// failed call can be retried. A second call after success is refused until Finalizar is
        /// called.
        /// </summary>
        public int Inicializar(ComunicadorParams parametrosTemp)
        {
            if (inicializado)
            {
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_JA_INICIADO, "Comunicador já iniciado", false);
                return ErroDefs.ERR_REP_JA_INICIADO;
            }

            // Parameters are kept even if a later step fails.
            parametros = parametrosTemp;

            try
            {
                configuracoes = new Configuracoes();
                configuracoes.InicializarConfiguracoes();
            }
            catch (Exception)
            {
                // Unlike the not-initialized errors elsewhere, Inicializar's errors are recorded
                // but not saved with SalvarEmAquivo.
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_ARQUIVO_CONFIG, "Erro ao iniciar arquivo de Configurações", false);
                return ErroDefs.ERR_REP_ARQUIVO_CONFIG;
            }

            string caminhoLog = parametrosTemp.CaminhoLog;

            try
            {
                // The log folder comes from the parameter, then the configuration, then a folder
                // under CommonApplicationData on Vista or later or the current directory on older
                // systems. Only this last fallback is created when missing.
                if (string.IsNullOrEmpty(caminhoLog))
                {
                    caminhoLog = configuracoes.CaminhoLog;

                    if (string.IsNullOrEmpty(caminhoLog))
                    {
                        if (Util.IsWinVistaOrLater())
                        {
                            caminhoLog = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Brarerix\FENVARIA";
                        }
                        else
                        {
                            caminhoLog = Util.PutSlash(Directory.GetCurrentDirectory());
                        }

                        if (!Directory.Exists(caminhoLog))
                        {
                            Directory.CreateDirectory(caminhoLog);
                        }
                    }
                }

                // Adds a backslash only when needed, so "D:\logs" and "D:\logs\" both give
                // "D:\logs\ComunicadorREP3.log".
                caminhoLog += (caminhoLog.EndsWith(@"\") ? @"ComunicadorREP3.log" : @"\ComunicadorREP3.log");

                logEventos.ConfigurarLog(caminhoLog, configuracoes.TamMaximoLog, configuracoes.DebugAtivo);
                 // A web-folder failure returns before inicializado is set, after the log has
                 // already been configured.
                 if (verificaDiretorioWeb() != RetornoDefs.RETORNO_OK) {
                    return ErroDefs.ERR_DIR_WEB_INVALIDO;
                }

                logEventos.AdicionarInformacao("COMUNICADOR INICIADO");

                inicializado = true;

                return RetornoDefs.RETORNO_OK;

            } catch (Exception) {
                // Any exception in this block, including one from creating the folder or checking
                // the web folder, returns ERR_REP_ARQUIVO_LOG.
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_ARQUIVO_LOG, "Erro ao iniciar configuraçõeos de Log", false);
                return ErroDefs.ERR_REP_ARQUIVO_LOG;
            }
        }

        /// <summary>
        /// Only clears the flag. Parameters, configuration and log setup stay as they are, and
        /// Inicializar can run again.
        /// </summary>
        public void Finalizar()
        {
            inicializado = false;
        }



        public int ObterDataHoraREP()
        {
            // Records the error for export and writes it out before returning, a pattern every
            // guarded operation below repeats.
            if (!inicializado)
            {
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_NAO_INICIADO, "Comunicador não iniciado", false);
                Exportacao.SalvarEmAquivo();
                return ErroDefs.ERR_REP_NAO_INICIADO;
            }

            var leitura = new LeituraDataHora();
            return leitura.Executar(false, parametros.ModoOculto);
        }


        public int ObterAutonomiaBobina()
        {
            if (!inicializado)
            {
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_NAO_INICIADO, "Comunicador não iniciado", false);
                Exportacao.SalvarEmAquivo();
                return ErroDefs.ERR_REP_NAO_INICIADO;
            }

            var leitura = new LeituraAutonomiaBobina();
            return leitura.Executar(false, parametros.ModoOculto);
        }

        public int AjustarDataHoraREP()
        {

            if (!inicializado)
            {
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_NAO_INICIADO, "Comunicador não iniciado", false);
                Exportacao.SalvarEmAquivo();
                return ErroDefs.ERR_REP_NAO_INICIADO;
            }

            var ajuste = new AjusteDataHora();
            return ajuste.Executar(false, parametros.ModoOculto);
        }

        public int Coletar()
        {
            if (!inicializado)
            {
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_NAO_INICIADO, "Comunicador não iniciado", false);
                Exportacao.SalvarEmAquivo();
                return ErroDefs.ERR_REP_NAO_INICIADO;
            }

            var coleta = new Coleta();
            return coleta.Executar(false, parametros.ModoOculto);
        }

        public int ColetarUSB()
        {
            if (!inicializado)
            {
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_NAO_INICIADO, "Comunicador não iniciado", false);
                Exportacao.SalvarEmAquivo();
                return ErroDefs.ERR_REP_NAO_INICIADO;
            }

            var coleta = new ColetaUSB();
            // Passes true as the first Executar argument, where Coletar passes false.
            return coleta.Executar(true, parametros.ModoOculto);
        }

        public int AtualizarEquipamento(bool configurarLeitores = false)
        {
            if (!inicializado)
            {
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_NAO_INICIADO, "Comunicador não iniciado", false);
                Exportacao.SalvarEmAquivo();
                return ErroDefs.ERR_REP_NAO_INICIADO;
            }


            // AtualizaEquipamento receives configurarLeitores and false, and Executar takes the
            // USB and hidden modes from parametros.
            var atualizaDados = new AtualizaEquipamento(configurarLeitores, false);
            return atualizaDados.Executar(parametros.ModoUSB, parametros.ModoOculto);
        }

        /// <summary>
        /// Not guarded by inicializado. Returns the capture code unchanged, along with the first
        /// template or an empty string when none was captured.
        /// </summary>
        public int Capturar1Digital(IntPtr HandlePIC, int timeOutSeg, out string template)
        {
            string[] templatesIndividuias = new string[0];
            int retorno = leitorCAMAUSB.CapturarDigitais(out templatesIndividuias,false, HandlePIC, timeOutSeg);
            if (templatesIndividuias.Length > 0)
                template = templatesIndividuias[0];
            else
                template = "";
            return retorno;
        }


        public int CapturarDigitais(out string[] templatesIndividuias)
        {
            // Passes true, no window handle, and 120 in the position where Capturar1Digital passes
            // its timeOutSeg.
            return leitorCAMAUSB.CapturarDigitais(out templatesIndividuias, true, IntPtr.Zero, 120);
        }

        /// <summary>
        /// Splits base64 data into 499-byte templates and encodes each one again. For example, 998
        /// bytes give 2 templates, while 1000 bytes leave a remainder of 2 and return
        /// ERRO_PARAMETRO_INVALIDO. Invalid or null base64 also returns it with an empty array. An
        /// empty string decodes to 0 bytes and returns OK with no templates.
        /// </summary>
        public int ConverterParaTemplateIndividual(string templatesConcatenados, out string[] templatesIndividuias)
        {
            // Set first so that the remainder error also returns an empty array.
            templatesIndividuias = new string[0];

            byte[] templatesConcatenadosBytes;
            try {
                templatesConcatenadosBytes = Convert.FromBase64String(templatesConcatenados);
                if (templatesConcatenadosBytes.Length % 499 != 0)
                    return RetornoDefs.ERRO_PARAMETRO_INVALIDO;
            }catch {
                return RetornoDefs.ERRO_PARAMETRO_INVALIDO;
            }
            int qtdTemplates = templatesConcatenadosBytes.Length / 499;
            templatesIndividuias = new string[qtdTemplates];
            for (int i = 0; i < qtdTemplates; i++)
                templatesIndividuias[i] = Convert.ToBase64String(templatesConcatenadosBytes, i *499, 499);
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>
        /// Calls Finalizar first so that Inicializar does not refuse a second start. It builds
        /// network parameters with USB off and an empty log path, so the log folder comes from the
        /// configuration or the default.
        /// </summary>
        public int InicializarGerenciamentoBio(string numeroSerie, string senha, string CPF, string IP, string porta)
        {
            this.Finalizar();
            ComunicadorParams parametrosTemp = new ComunicadorParams();
            parametrosTemp.NumeroSerie = numeroSerie;
            parametrosTemp.SenhaDados = senha;
            parametrosTemp.CPF = CPF;
            parametrosTemp.EnderecoIP = IP;
            parametrosTemp.PortaComunicacao = porta;
            parametrosTemp.ModoUSB = false;
            parametrosTemp.CaminhoLog = "";
            return Inicializar(parametrosTemp);
        }
        
        /// <summary>
        /// Not guarded by inicializado. On a listing error it returns that code with an empty
        /// array. Otherwise it pairs each PIS with its count of biometric IDs as text, skipping PIS
        /// values that begin with "FF".
        /// </summary>
        public int ListarUsuariosBiometria(out KeyValuePair<string, string>[] Lista_PIS_QuantBiometrias)
        {
            Lista_PIS_QuantBiometrias = new KeyValuePair<string, string>[0];
            List<Funcionario> lista;
            List<KeyValuePair<string, string>> listaPIS = new List<KeyValuePair<string, string>>();
            int retorno = grIndividualBio.listarUsuarios(out lista, false);
            if (retorno != RetornoDefs.RETORNO_OK)
                return retorno;
            foreach (Funcionario funcionario in lista)
                if (funcionario.Pis.Substring(0,2)!="FF")
                   listaPIS.Add(new KeyValuePair<string, string>(funcionario.Pis, funcionario.IdsBiometricos.Count.ToString()));
            Lista_PIS_QuantBiometrias = listaPIS.ToArray();
            return RetornoDefs.RETORNO_OK;
        }


        public int LerTemplatesUsuario(string PISUsuario, out string[] templatesIndividuias)
        {
            return grIndividualBio.LerDigitaisUsuario(PISUsuario, out templatesIndividuias);
        }

        public int ExcluirTemplatesUsuario(string PISUsuario)
        {
            return grIndividualBio.excluirDigitaisFuncionario(PISUsuario);
        }

        public int GravarTemplatesUsuario(string PISUsuario, string[] templatesIndividuias)
        {
            return grIndividualBio.GravaDigitaisUsuario(PISUsuario, templatesIndividuias);
        }

        public int GerarListaUsuarios()
        {
            if (!inicializado)
            {
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_NAO_INICIADO, "Comunicador não iniciado", false);
                Exportacao.SalvarEmAquivo();
                return ErroDefs.ERR_REP_NAO_INICIADO;
            }

            var exportaListaFuncionarios = new ExpListaFuncionarios();
            return exportaListaFuncionarios.Executar(false, parametros.ModoOculto);
        }

        public int ObterChavePublica(out string chavePublica)
        {
            chavePublica = string.Empty;
            if (!inicializado)
            {
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_NAO_INICIADO, "Comunicador não iniciado", false);
                Exportacao.SalvarEmAquivo();
                return ErroDefs.ERR_REP_NAO_INICIADO;
            }

            int retorno;
            // Executar always runs in hidden mode here, whatever parametros.ModoOculto says.
            var obterChavePublica = new ObterChavePublica();

            //Obter a chave publica
            retorno = obterChavePublica.Executar(false, true);

            if (retorno == RetornoDefs.RETORNO_OK)
            {
                // The key bytes are decoded as ASCII only on success; for any other result
                // chavePublica stays empty.
                chavePublica = Encoding.ASCII.GetString(obterChavePublica.ChavePublica);
            }
            return retorno;

        }

        public int GerenciamentoBiometrico()
        {
            if (!inicializado)
            {
                Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_REP_NAO_INICIADO, "Comunicador não iniciado", false);
                Exportacao.SalvarEmAquivo();
                return ErroDefs.ERR_REP_NAO_INICIADO;
            }

            var gerenciamentoBiometrico = new GerenciamentoBiometrico();
            return gerenciamentoBiometrico.Executar(parametros.ModoUSB, parametros.ModoOculto);
        }

        /// <summary>
        /// Only checks in web mode: Exportacao.init must accept parametros.CaminhoWeb, otherwise
        /// the error is recorded, saved and returned.
        /// </summary>
        private int verificaDiretorioWeb() {
            if (parametros.ModoWeb) {
                if (!Exportacao.init(parametros.CaminhoWeb)) {
                    Exportacao.setValoresParaExp("ERR", ErroDefs.ERR_DIR_WEB_INVALIDO, "Diretório inválido.", false);
                    Exportacao.SalvarEmAquivo();
                    return ErroDefs.ERR_DIR_WEB_INVALIDO;
                }
            }

            return RetornoDefs.RETORNO_OK;
        }
    }
}
