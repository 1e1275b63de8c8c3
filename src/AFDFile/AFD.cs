using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using NORDARIX.Modelo;
using NORDARIX.Exceptions;
using NORDARIX.Protocolo;

namespace NORDARIX.AFDFile
{
    /// <summary>
    /// Classe responsável pela criação e definição do formato do arquivo final (AFD) que será disponibilizado.
    /// </summary>
    class AFD
    {
        #region Atributos

        /// <summary>
        /// Opened by Abrir and closed by FecharArquivo; every Gravar* method assumes Abrir has
        /// already run.
        /// </summary>
        private StreamWriter sw;
        private Crc16Ccitt calculoCRC;
        private DateTime dataInicio;
        private int totalRegEmpresa;
        private int totalRegFuncionario;
        private int totalRegPonto;
        private int totalRegAjusteRTC;
        /// <summary>
        /// Stream offset where this run's header line starts. GravarDatasCabecalho seeks from here,
        /// so it stays correct when incremental mode appends a new header after existing content.
        /// </summary>
        private long posicaoAtual;
        private int totalRegEventoSensivel;
        private DateTime dataInicialRegistros;
        private DateTime dataFinalRegistros;
        private string pastaDestinoAFD;
        /// <summary>
        /// The header's first 204 characters, before the dates; GravarDatasCabecalho computes the
        /// CRC again over them and the dates.
        /// </summary>
        private string inicioCabecalho;
        /// <summary>
        /// The header and the trailer share one Crc16Ccitt instance built with this initial value,
        /// so both checksums use the same starting value.
        /// </summary>
        private InitialCrcValue initialCrcValue = InitialCrcValue.NonZero1;
        
        #endregion

        #region Construtor(es)

        public AFD()
        {
            initialCrcValue = InitialCrcValue.NonZero1;
            calculoCRC = new Crc16Ccitt(initialCrcValue);
        }
        #endregion

        #region Propriedades Públicas

        public int TotalRegistrosEmpresa
        { get { return totalRegEmpresa; } }
        public int TotalRegistrosAjusteRTC
        { get { return totalRegAjusteRTC; } }
        public int TotalRegistrosPonto
        { get { return totalRegPonto; } }
        public int TotalRegistrosFuncionario
        { get { return totalRegFuncionario; } }
        public int TotalRegistrosEventoSensivel
        { get { return totalRegEventoSensivel; } }
        /// <summary>
        /// The per-type counters summed. AtualizarDatas reads this to detect the first record, so
        /// it must count the record being written.
        /// </summary>
        public int TotalRegistros
        {
            get
            {
                return this.totalRegAjusteRTC +
                    this.totalRegEmpresa +
                    this.totalRegFuncionario +
                    this.totalRegPonto +
                    this.totalRegEventoSensivel;
            }
        }

        public string PastaDestino
        {
            get { return pastaDestinoAFD; }
        }
        #endregion

        #region Métodos Privados
        /// <summary>
        /// Método responsável por calcular a data inicial e final dos registros
        /// de tal forma que sempre contenha a data com o menor e o maior valor respectivamente.
        /// </summary>
        /// <param name="dataGravacaoRegistro">DateTime - Data de gravação do registro</param>
        private void AtualizarDatas(DateTime dataGravacaoRegistro)
        {
            // A total of 1 means this is the first record, provided SomarContador ran for it
            // before GravarRegistro. If the counter is not raised first, the range never seeds and
            // keeps the default DateTime.
            if (this.TotalRegistros == 1)
            {
                dataInicialRegistros = dataGravacaoRegistro;
                dataFinalRegistros = dataGravacaoRegistro;
                return;
            }

            //Recebe data inicial
            //Se a data de gravação for menor que a data inicial
            //dos registros, substitui a data inicial
            if (DateTime.Compare(dataGravacaoRegistro, dataInicialRegistros) < 0)
                dataInicialRegistros = dataGravacaoRegistro;

            //Recebe data final
            //Se a data de gravação for maior que a data final
            //dos registros, substitui a data final
            if (DateTime.Compare(dataGravacaoRegistro, dataFinalRegistros) > 0)
                dataFinalRegistros = dataGravacaoRegistro;
        }
        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Método responsável por abrir e criar o arquivo no local indicado
        /// com o nome indicado.
        /// Caso o arquivo já exista, é lançada um exceção.
        /// </summary>
        /// <param name="pastaDestino">Pasta destino para salvar o arquivo</param>
        /// <param name="nomeArquivo">Nome que conterá o arquivo</param>
        /// <exception cref="ArquivoExisteException">Arquivo já existe na pasta destino</exception>
        public void Abrir(string pastaDestino, string nomeArquivo)
        {
            // An empty folder falls back to the executable's folder. Any other folder must already
            // exist, because it is never created here.
            this.pastaDestinoAFD = pastaDestino;
            if (string.IsNullOrEmpty(pastaDestinoAFD))
            {
                //Pega o nome da pasta atual
                pastaDestinoAFD = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            else
            {
                if (!Directory.Exists(pastaDestinoAFD))
                {
                    PastaColetaInvalidaException e = new PastaColetaInvalidaException(); //A pasta de coleta indicada não existe no sistema;
                    Comunicador.Instance.LogEventos.AdicionarExcecao("Falha ao criar o afd em: " + pastaDestinoAFD, e);
                    throw e;
                }
            }

            if (string.IsNullOrEmpty(nomeArquivo))
            {
                // Default name: CD-AFD + day, month and two-digit year + "-" + hour, minute and
                // second + "-" + serial number + ".txt".
                nomeArquivo = string.Format("CD-AFD{0:d2}{1:d2}{2:d2}-{3:d2}{4:d2}{5:d2}-{6}.txt",
                                                DateTime.Now.Day,
                                                DateTime.Now.Month,
                                                DateTime.Now.Year % 1000,
                                                DateTime.Now.Hour,
                                                DateTime.Now.Minute,
                                                DateTime.Now.Second,
                                                Comunicador.Instance.Parametros.NumeroSerie);
            }

            // Adds a backslash only when the folder lacks one, so "C:\x" and "C:\x\" give the same
            // path.
            nomeArquivo = pastaDestinoAFD + (pastaDestinoAFD.EndsWith("\\") ? "" : "\\") + nomeArquivo;

            if (!Comunicador.Instance.Parametros.ModoIncremental)
            {
                // CreateNew throws if the file exists. Every failure here, not only an existing
                // file, is reported as ArquivoExisteException.
                try
                {
                    // Executa instrução TRY
                    sw = new StreamWriter(File.Open(nomeArquivo, FileMode.CreateNew), Encoding.GetEncoding(1252));
                }
                catch
                {
                    // Manipula uma exceção de e/s
                    throw new ArquivoExisteException(); //O arquivo já existe na pasta destino;
                }
            }
            else
            {
                // Incremental mode opens an existing file without truncating it. GravarCabecalho
                // then seeks to the end, so the new content is appended.
                sw = new StreamWriter(File.Open(nomeArquivo, FileMode.OpenOrCreate), Encoding.GetEncoding(1252));
            }

            
        }

        /// <summary>
        /// Método responsável por criar o Cabeçalho do arquivo AFD
        /// </summary>
        /// <param name="e">Empregador</param>
        public void GravarCabecalho(Empregador e, bool atualizaData = false)
        {

            // Field widths before the dates are 9+1+1+14+12+150+17 = 204 characters. This assumes
            // TipoIdentificador is one character, and GravarDatasCabecalho relies on that offset.
            String cabecalho = "";
            cabecalho += "000000000";//NSR
            cabecalho += "1";//Tipo de Registro do Cabeçalho
            cabecalho += e.TipoIdentificador;//Tipo Inscrição do Empregador (1- CNPJ, 2- CPF)
            cabecalho += e.CpfCnpj.PadLeft(14, '0');//Número de Inscrição do Empregador
            cabecalho += e.Cei.PadLeft(12, '0');//Cei do Empregador
            cabecalho += e.RazaoSocial.PadRight(150, ' ');//Razão Social do Empregador
            cabecalho += Comunicador.Instance.Parametros.NumeroSerie.PadLeft(17,'0');//Número de série do REP
            inicioCabecalho = cabecalho;
            //Calcula as datas e grava no arquivo
            if (atualizaData)
            {
                //Data Inicial e Final dos Registros
                cabecalho += String.Format("{0:ddMMyyyy}", dataInicialRegistros);//Data Inicial dos Registros
                // Both dates come from the records written so far, so this branch belongs after
                // all records. Otherwise the dates are sixteen zeros.
                cabecalho += String.Format("{0:ddMMyyyy}", dataFinalRegistros);//Data Final dos Registros
            }
            else
            {
                //Data de realização da coleta
                dataInicio = DateTime.Now;
                // Sixteen zeros hold the place of the two 8-character dates, so the line length
                // stays the same when they are filled in later.
                cabecalho += "0000000000000000";
            }
            //Data hora de geração do arquivo
            cabecalho += String.Format("{0:ddMMyyyyHHmm}", dataInicio);

            // The checksum covers the whole line built so far, including the dates or zeros and
            // the generation time, in the file's code page 1252. It is appended as 4 uppercase hex
            // digits.
            byte[] data = Encoding.GetEncoding(1252).GetBytes(cabecalho);
            UInt16 codigo = calculoCRC.ComputeChecksum(data);

            cabecalho += codigo.ToString("X4");//CRC

            // When rewriting, the line goes back where this run's header began, with no newline,
            // so the original line's end and the following records stay in place. Flush first so
            // buffered text is not written after the seek.
            if (atualizaData)
            {
                sw.Flush();
                sw.BaseStream.Seek(posicaoAtual, SeekOrigin.Begin);
                sw.Write(cabecalho);
            }
            else
            {
                // Seeking to the end and saving the position lets GravarDatasCabecalho find this
                // header again later.
                sw.BaseStream.Seek(0, SeekOrigin.End);
                posicaoAtual = sw.BaseStream.Position;
                sw.WriteLine(cabecalho);
            }
        }

        /// <summary>
        /// Método responsável por gravar as linhas que representam os registros REP no arquivo.
        /// </summary>
        /// <param name="p">Pacote recebido</param>
        public bool GravarRegistro(PacoteResposta p)
        {
            try
            {
                // Returns false without writing when the flag is unknown or the packet cannot be
                // parsed. The counters are not touched here.
                RegistroMRP registro = this.GerarLinhaAFD(p);
                if (registro == null) { return false; }
                
                //Salva os dados
                sw.WriteLine(registro.GetLinhaAFD());
                //Atualiza datas dos Registros (sempre o maior intervalo)
                AtualizarDatas(registro.DataHoraGravacao);

                return true;
            }
            catch (Exception)
            {
                //se o dado lido estiver inválido, ele pula
                return false;
            }
        }

        /// <summary>
        /// Maps the flag byte at Dados[POS_FLAG] to a record type. These ranges must stay in step
        /// with SomarContador and SubtrairContador. Unknown flags are logged and yield null.
        /// </summary>
        public RegistroMRP GerarLinhaAFD(PacoteResposta p)
        {
            RegistroMRP registro;
            try
            {
                if ((p.Dados[POS_FLAG] >= 224) &&
                    (p.Dados[POS_FLAG] <= 231)) //Registro de Ponto
                {
                    registro = FactoryModelo.getRegistroPontoMRP(p);
                }
                else if (p.Dados[POS_FLAG] == 245) //Registro Ajuste do Relógio
                {
                    registro = FactoryModelo.getRegistroAjusteRTC(p);
                }
                else if ((p.Dados[POS_FLAG] == 240) ||
                    (p.Dados[POS_FLAG] == 241)) //Empresa + Política de Marcação do Ponto
                {
                    registro = FactoryModelo.getRegistroMRPEmpresa(p);
                }
                else if ((p.Dados[POS_FLAG] >= 242) &&
                    (p.Dados[POS_FLAG] <= 244)) //Funcionário + Senhas dos Empregados
                {
                    registro = FactoryModelo.getRegistroMRPFuncionario(p);
                }
                else if (p.Dados[POS_FLAG] == 246) //Eventos Sensíveis
                {
                    registro = FactoryModelo.getRegistroEventoSensivel(p);
                }
                else
                {
                    Comunicador.Instance.LogEventos.AdicionarErro("O registro lido da MRP para geração de Log possui um flag inválido\r\nPacote recebido: " + BitConverter.ToString(p.GetBufferPacote()));
                    return null;
                }
            }
            catch (Exception)
            {
                //se o dado lido estiver inválido, ele pula
                return null;
            }

            return registro;
        }

        /// <summary>
        /// Uses the same flag ranges as GerarLinhaAFD. An unknown flag changes no counter. Call
        /// this before GravarRegistro so AtualizarDatas sees the right total.
        /// </summary>
        public void SomarContador(PacoteResposta p)
        {
            if ((p.Dados[POS_FLAG] >= 224) &&
                (p.Dados[POS_FLAG] <= 231)) //Registro de Ponto
            {
                this.totalRegPonto++;
            }
            else if (p.Dados[POS_FLAG] == 245) //Registro Ajuste do Relógio
            {
                this.totalRegAjusteRTC++;
            }
            else if ((p.Dados[POS_FLAG] == 240) ||
                (p.Dados[POS_FLAG] == 241)) //Empresa + Política de Marcação do Ponto
            {
                this.totalRegEmpresa++;
            }
            else if ((p.Dados[POS_FLAG] >= 242) &&
                (p.Dados[POS_FLAG] <= 244)) //Funcionário + Senhas dos Empregados
            {
                this.totalRegFuncionario++;
            }
            else if (p.Dados[POS_FLAG] == 246) //Eventos Sensíveis
            {
                this.totalRegEventoSensivel++;
            }
        }

        /// <summary>
        /// Undoes SomarContador for the same packet, using the same flag ranges.
        /// </summary>
        public void SubtrairContador(PacoteResposta p)
        {
            if ((p.Dados[POS_FLAG] >= 224) &&
                (p.Dados[POS_FLAG] <= 231)) //Registro de Ponto
            {
                this.totalRegPonto--;
            }
            else if (p.Dados[POS_FLAG] == 245) //Registro Ajuste do Relógio
            {
                this.totalRegAjusteRTC--;
            }
            else if ((p.Dados[POS_FLAG] == 240) ||
                (p.Dados[POS_FLAG] == 241)) //Empresa + Política de Marcação do Ponto
            {
                this.totalRegEmpresa--;
            }
            else if ((p.Dados[POS_FLAG] >= 242) &&
                (p.Dados[POS_FLAG] <= 244)) //Funcionário + Senhas dos Empregados
            {
                this.totalRegFuncionario--;
            }
            else if (p.Dados[POS_FLAG] == 246) //Eventos Sensíveis
            {
                this.totalRegEventoSensivel--;
            }
        }

        /// <summary>
        /// Reverse mutates the caller's list. Any write failure returns false, and lines written
        /// before the failure stay in the file.
        /// </summary>
        public bool GravarConteudo(List<string> linhas, bool inverterConteudo = false)
        {
            bool resultado;
            try
            {
                if (inverterConteudo)
                {
                    linhas.Reverse();
                }
                foreach (string registro in linhas)
                {
                    sw.WriteLine(registro);
                }
                resultado = true;
            }
            catch
            {
                resultado = false;
            }
            return resultado;
            
        }

        public void GravarDatasCabecalho() 
        {
            sw.Flush();
            // 204 is the width of the header fields before the dates, counted from where this
            // run's header began.
            sw.BaseStream.Seek(posicaoAtual + 204, SeekOrigin.Begin);
            sw.Write(String.Format("{0:ddMMyyyy}", dataInicialRegistros));//Data Inicial dos Registros
            sw.Write(String.Format("{0:ddMMyyyy}", dataFinalRegistros));//Data Final dos Registros
            // The generation time stays as it was; the CRC is computed again to cover the dates.
            String datasHora = String.Format("{0:ddMMyyyy}{1:ddMMyyyy}{2:ddMMyyyyHHmm}", dataInicialRegistros, dataFinalRegistros, dataInicio);
            sw.Write(datasHora.Substring(16) + calculoCRC.ComputeChecksum(Encoding.GetEncoding(1252).GetBytes(inicioCabecalho + datasHora)).ToString("X4"));
        }

        /// <summary>
        /// Método responsável por gravar o Rodapé do arquivo.
        /// </summary>
        public void GravarRodape()
        {
            //Linha Trailer
            String rodape = "";

            rodape += "999999999";//NSR
            // Each total is zero-padded to 9 digits. The order must match the trailer layout:
            // company, punch, clock adjustment, employee, sensitive event.
            rodape += String.Format("{0:d9}", totalRegEmpresa);//- Total de Registros (Tipo 2) - Empresa Principal (MP)
            rodape += String.Format("{0:d9}", totalRegPonto);//- Total de Registros de Marcação de Ponto (Tipo 3) (P)
            rodape += String.Format("{0:d9}", totalRegAjusteRTC);//- Total de Registros de Acerto do Relógio (Tipo 4)(A)
            rodape += String.Format("{0:d9}", totalRegFuncionario);//- Total de Inclusões, Alterações ou Exclusões de Funcionários (Tipo 5) (E)
            rodape += String.Format("{0:d9}", totalRegEventoSensivel);//Total Registros de Eventos Sensíveis

            rodape += "9";//Tipo de Registro do Trailer

            byte[] data = System.Text.ASCIIEncoding.ASCII.GetBytes(rodape);
            // The checksum covers the 9-digit trailer NSR, the five totals and the type digit.
            UInt16 codigo = calculoCRC.ComputeChecksum(data);

            rodape += codigo.ToString("X4");//CRC
            sw.WriteLine(rodape);
        }

        /// <summary>
        /// Método responsável por fechar o arquivo criado para manipulação.
        /// Para finalizar a manipulação utilizar o método
        /// FecharArquivo
        /// </summary>
        public void FecharArquivo()
        {
            sw.Flush();
            sw.Close();
        }

        #endregion

        private static int POS_FLAG = 3;
    }
}
