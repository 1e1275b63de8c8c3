/*
 * Keeps a list of employees in a DataSet with one table and moves it between a semicolon-separated
 * text file, the DataSet and an XML file. MontaXMLPadrao adds the "Campos" table,
 * CarregaArquivoPRV fills it line by line through AdicionarRegistro, and SalvarArquivo and
 * CarregaArquivoXML write it to XML or read it back. Every method after MontaXMLPadrao reaches the
 * table as dataset.Tables[0], so the table must exist and be the first one before they run.
 * Failures are logged through Comunicador's log, sent to Exportacao and returned as an int code
 * instead of being thrown. CompareLinha tells whether two rows describe the same employee.
 */
using System;
using System.Text;
using System.Data;
using NORDARIX.NET;
using NORDARIX.Modelo;
using NORDARIX.Defs;
using System.IO;
using NORDARIX.ExportacaoDados;

namespace NORDARIX.Atualizacao
{
    internal class FuncionarioXML
    {
        /// <summary>
        /// Tables.Add with a name already in the DataSet throws, so this is meant to run once on
        /// each DataSet.
        /// </summary>
        public void MontaXMLPadrao(DataSet dataset)
        {
            //DADOS DAS  MARCAÇÕES
            DataTable dtTabela = dataset.Tables.Add("Campos");
            dtTabela.Columns.Add("Pis", typeof(String));
            // Columns added without a type are strings too, so all six columns hold text.
            // AdicionarRegistro and CompareLinha reach them by these names, so a rename here has
            // to be repeated there.
            dtTabela.Columns.Add("Cracha");
            dtTabela.Columns.Add("IdBiometrico");
            dtTabela.Columns.Add("Nome");
            dtTabela.Columns.Add("UtilizaLeitorBio");
            dtTabela.Columns.Add("Comando");
        }

        public int SalvarArquivo(DataSet dataset, String caminhoNomearquivo)
        {
            try
            {
                if (String.IsNullOrEmpty(caminhoNomearquivo))
                {
                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O Arquivo para o equipamento {0} não foi corretamente criado.", Comunicador.Instance.Parametros.NumeroSerie));
                    // An empty path is reported with the same code as a write exception.
                    Exportacao.setValoresParaExp("ERR", RetornoDefs.ERRO_GRAVARARQUIVOXML, "Erro ao gravar arquivo XML", false);
                    return RetornoDefs.ERRO_GRAVARARQUIVOXML;
                }
                // Each row is written as a "Campos" element with one child element per column.
                dataset.WriteXml(caminhoNomearquivo);
                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao(string.Format("Erro ao salvar o arquivo do equipamento {0}.", Comunicador.Instance.Parametros.NumeroSerie), ex);
                Exportacao.setValoresParaExp("ERR", RetornoDefs.ERRO_GRAVARARQUIVOXML, "Erro ao gravar arquivo XML", false);
                return RetornoDefs.ERRO_GRAVARARQUIVOXML;
            }
        }

        /// <summary>
        /// A read failure returns the same code and the same export values as a write failure, so
        /// callers cannot tell the two apart from the result alone.
        /// </summary>
        public int CarregaArquivoXML(DataSet dataset, String caminhoNomearquivo)
        {
            try
            {
                dataset.ReadXml(caminhoNomearquivo);
                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao(string.Format("Erro ao carregar o arquivo do equipamento {0}.", Comunicador.Instance.Parametros.NumeroSerie), ex);
                Exportacao.setValoresParaExp("ERR", RetornoDefs.ERRO_GRAVARARQUIVOXML, "Erro ao gravar arquivo XML", false);
                return RetornoDefs.ERRO_GRAVARARQUIVOXML;
            }
        }
        /// <summary>
        /// Each line is read as badge;PIS;name;biometric flag, and fields past the fourth are
        /// ignored. For example "123;12345678901;JOAO;sim" becomes a row with Cracha "123", Pis
        /// "12345678901", Nome "JOAO" and UtilizaLeitorBio "SIM". Returns RETORNO_OK, the row limit
        /// code, AdicionarRegistro's code or ERRO_GRAVARARQUIVOXML.
        /// </summary>
        public int CarregaArquivoPRV(DataSet dataset, String caminhoNomeArquivo)
        {
            int retorno;
            StreamReader strReader = null;
            try
            {
                String[] arrCampo;

                // Read in code page 1252, the encoding the employee list export writes. The reader
                // is closed on every path.
                strReader = new StreamReader(caminhoNomeArquivo, System.Text.Encoding.GetEncoding(1252));

                // A new object for every line, so fields missing from a short line stay empty.
                Funcionario funcionario = new Funcionario();

                // Characters 5-9 of the serial number are read as an integer; a short or
                // non-numeric serial throws and returns ERRO_GRAVARARQUIVOXML.
                int serial = Convert.ToInt32(Comunicador.Instance.Parametros.NumeroSerie.Substring(5, 5));

                //Os equipamentos com serial 389 ou 390 não trabalham com leitora biométrica
                bool temLeitorBio = false;
                // For example, a serial with "00389" at characters 5-9 gives 389, so every
                // employee's flag is forced to false whatever the file says.
                if (serial == 389 || serial == 390)
                {
                    temLeitorBio = false;
                }
                else
                {
                    temLeitorBio = true;
                }
                 
                while (!strReader.EndOfStream)
                {
                    string strLinha = strReader.ReadLine();
                    funcionario = new Funcionario();
                    arrCampo = strLinha.Split(';');
                    // Fields are assigned by position, so a line with fewer than four fields
                    // leaves the rest at their defaults. An empty line splits into one empty field
                    // and still adds a row with an empty badge.
                    for (int i = 0; i < arrCampo.Length; i++)
                    {
                        switch (i)
                        {
                            case 0: funcionario.Cracha = arrCampo[i]; break;
                            case 1: funcionario.Pis = arrCampo[i]; break;
                            case 2: funcionario.Nome = arrCampo[i]; break;
                            case 3: if (temLeitorBio)
                                {
                                    // Only the text "SIM", in any case, turns the flag on. Any
                                    // other value, including an empty one, gives false.
                                    funcionario.UtilizaLeitorBio = arrCampo[i].Equals("SIM", StringComparison.CurrentCultureIgnoreCase);
                                }
                                else {
                                    funcionario.UtilizaLeitorBio = false;
                                }
                                break; 
                        }
                    }
                    // The check runs before each row is added, so at most 3000 rows are loaded; a
                    // 3001st line returns ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO.
                    if (dataset.Tables[0].Rows.Count >= 3000)
                    {
                        return RetornoDefs.ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO;
                    }
                    retorno = AdicionarRegistro(dataset, funcionario, "");
                    if (retorno != RetornoDefs.RETORNO_OK)
                    {
                        return retorno;
                    }
                }
                // With no rows read and USB mode on, one fixed placeholder employee is added, so
                // the table is not left empty. The object reused here is the last one built in the
                // loop, or the first one if the file had no lines.
                if (dataset.Tables[0].Rows.Count == 0 && Comunicador.Instance.Parametros.ModoUSB)
                {
                    funcionario.Cracha = "9999999999999999";
                    funcionario.Pis = "99999999990";
                    funcionario.Nome = "FUNCIONARIO EXEMPLO                                 ";
                    funcionario.UtilizaLeitorBio = false;
                    retorno = AdicionarRegistro(dataset, funcionario, "");
                    if (retorno != RetornoDefs.RETORNO_OK)
                    {
                        return retorno;
                    }
                }

                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao(string.Format("Erro ao carregar o arquivo funcionários do equipamento {0}.", Comunicador.Instance.Parametros.NumeroSerie), ex);
                Exportacao.setValoresParaExp("ERR", RetornoDefs.ERRO_GRAVARARQUIVOXML, "Erro ao gravar arquivo XML", false);
                return RetornoDefs.ERRO_GRAVARARQUIVOXML;
            }
            finally
            {
                if (strReader != null)
                    strReader.Close();
            }
        }

        /// <summary>
        /// The employee's IdsBiometricos list is not used. Every row gets the fixed IdBiometrico
        /// "0000000000", and the flag is stored as "SIM" or "NAO". CarregaArquivoPRV passes an
        /// empty comando.
        /// </summary>
        public int AdicionarRegistro(DataSet dataset, Funcionario funcionario, String comando)
        {
            try
            {
                DataRow linha = dataset.Tables[0].NewRow();
                linha["Pis"] = funcionario.Pis;
                linha["Cracha"] = funcionario.Cracha;
                linha["IdBiometrico"] = "0000000000";
                linha["Nome"] = funcionario.Nome;
                linha["UtilizaLeitorBio"] = funcionario.UtilizaLeitorBio ? "SIM" : "NAO";
                linha["Comando"] = comando;
                dataset.Tables[0].Rows.Add(linha);

                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao(string.Format("Erro ao adicionar um registro ao arquivo do equipamento {0}.", Comunicador.Instance.Parametros.NumeroSerie), ex);
                Exportacao.setValoresParaExp("ERR", RetornoDefs.ERRO_GRAVARARQUIVOXML, "Erro ao gravar arquivo XML", false);
                return RetornoDefs.ERRO_GRAVARARQUIVOXML;
            }
        }

        /// <summary>
        /// Rows match only if the PIS, the badge, the trimmed name ignoring case and the biometric
        /// flag all agree. A badge longer than 12 characters is cut to characters 4-15, so
        /// "0000123456789012" (16 characters) and "123456789012" match. A badge of 13 to 15
        /// characters makes Substring throw, and the catch then reports the rows as different.
        /// </summary>
        internal bool CompareLinha(DataRow rowA, DataRow rowB)
        {
            try
            {
                if (!rowA["Pis"].ToString().Equals(rowB["Pis"].ToString()))
                {
                    return false;
                }

                String crachaA = rowA["Cracha"].ToString();
                if (crachaA.Length > 12)
                    crachaA = crachaA.Substring(4, 12);

                String crachaB = rowB["Cracha"].ToString();
                if (crachaB.Length > 12)
                    crachaB = crachaB.Substring(4, 12);


                if (!crachaA.Equals(crachaB))
                {
                    return false;
                }
                if (!rowA["Nome"].ToString().Trim().Equals(rowB["Nome"].ToString().Trim(), StringComparison.CurrentCultureIgnoreCase))
                {
                    return false;
                }
                if (!rowA["UtilizaLeitorBio"].ToString().Equals(rowB["UtilizaLeitorBio"].ToString()))
                {
                    return false;
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
