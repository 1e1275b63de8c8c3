/*
 * Builds a script of device protocol packets from the update files in one directory and then
 * delivers it, either to a pen drive or over the network. ExecutarOperacao runs the steps in a
 * fixed order. It reads the configuration file first. When neither constructor flag is set, it
 * then reads the company file, runs the base operation, and reads the employee file. Each step
 * appends packets through AdicionarPacoteScript or AdicionarPacoteScriptUSB. The packets are then
 * either written out by GravarScriptPenDrive or sent by AtualizaViaRede. The script collections
 * and the employee DataSet are instance state shared by all these steps, so one instance serves
 * one run.
 */
using System;
using System.Collections.Generic; 
using System.Collections;
using System.IO;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Text.RegularExpressions;
using NORDARIX.Atualizacao;
using NORDARIX.Defs;
using NORDARIX.Exceptions;
using NORDARIX.Modelo;
using NORDARIX.NET;
using NORDARIX.Protocolo;
using NORDARIX.USB;
using NORDARIX.Utilitarios;
using System.Threading;
using NORDARIX.Forrm;
using NORDARIX.BaseDados;

namespace NORDARIX.Operacoes
{
    /// <summary>
    /// Each Criar* step adds packets. Nothing is sent until ExecutarOperacao reaches the delivery
    /// step, so the script always holds every packet built during the run.
    /// </summary>
    internal class AtualizaEquipamento : FormComunicador
    {
        /// <summary>
        /// With configurarModelo set, only the model and serial packets are built. With
        /// configurarLeitores set (and no model), only the reader packet is built. With both false,
        /// the general configuration, company and employee steps all run.
        /// </summary>
        private bool configurarLeitores;
        private bool configurarModelo;
        /// <summary>
        /// Holds the employee rows loaded from Funcionarios.prv, each tagged with a command letter.
        /// It is null until TratarArquivoFuncionario runs, and ExecutarOperacao reads it after
        /// delivery to drop the deleted rows and rewrite the local base.
        /// </summary>
        private DataSet dsFuncionario;
        /// <summary>
        /// Keyed by command code in hex followed by the insertion count, so iteration sends packets
        /// grouped by ascending command code and, within one code, in the order they were added.
        /// </summary>
        private SortedList<string,Pacote> scriptComandos = new SortedList<string, Pacote>();
        /// <summary>
        /// Employee packets built in USB mode go here, in row order, and are written after every
        /// packet in scriptComandos. This list can receive null entries.
        /// </summary>
        private List<Pacote> scriptFuncUSB = new List<Pacote>();

        /// <summary>
        /// The flags only select which packets are built. No file or device is touched until
        /// ExecutarOperacao runs.
        /// </summary>
        public AtualizaEquipamento(bool configurarLeitores, bool configurarModelo)
        {
            this.configurarLeitores = configurarLeitores;
            this.configurarModelo = configurarModelo;
        }

        /// <summary>
        /// Returns RETORNO_OK, or ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO when the employee list was
        /// cut at the clock's maximum but the rest of the run succeeded; any other value is an
        /// error code.
        /// </summary>
        protected override int ExecutarOperacao()
        {
            AtribuirTextoProgresso("Aguarde...", 16681);
            // Three steps match the AtribuirProgresso(1..3) calls in TratarArquivoFuncionario.
            // That method widens the maximum again once it knows how many base rows it compares.
            AtribuirProgressoMaximo(3);
            int ret;
            bool resultadoErrorMemoriaMaxima = false;
            
            try
            {
                AtribuirTextoProgresso("Localizando arquivos de atualização...", 16641);
                // An empty configured path falls back to the executable's folder, with a trailing
                // slash added.
                String caminhoArquivosAtualizacao = Comunicador.Instance.Parametros.CaminhoArquivo;
                if (String.IsNullOrEmpty(caminhoArquivosAtualizacao))
                {
                    caminhoArquivosAtualizacao = Util.PutSlash(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
                }
                // A missing directory ends the run here, before any packet is built, with
                // ERRO_DIRETORIOINVALIDO.
                if (!Util.VerificarExisteDiretorio(Util.PutSlash(caminhoArquivosAtualizacao), Comunicador.Instance.LogEventos))
                {
                    AtribuirTextoProgresso("Diretório inválido", 16389);
                    ExibirMensagemErro(RetornoDefs.ERRO_DIRETORIOINVALIDO);
                    AtribuirProgresso(1);
                    return RetornoDefs.ERRO_DIRETORIOINVALIDO;
                }
                // The configuration file is always handled, in every mode. An invalid file only
                // adds a warning and returns OK, so it produces no packets without stopping the
                // run.
                ret = TratarArquivoConfiguracao(caminhoArquivosAtualizacao, configurarLeitores, configurarModelo);
                if (ret != RetornoDefs.RETORNO_OK)
                {
                    AtribuirTextoProgresso("Falha ao atualizar o arquivo de configuração", 16390);
                    return ret;
                }
                // The company and employee files are processed only in the full-update mode, when
                // both flags are false.
                if (!configurarLeitores && !configurarModelo)
                {
                    ret = TratarArquivoEmpresa(caminhoArquivosAtualizacao);
                    if (ret != RetornoDefs.RETORNO_OK)
                    {
                        AtribuirTextoProgresso("Falha ao atualizar o arquivo de empresa", 16391);
                        return ret;
                    }
                    // This runs after the company file is read, so any state that
                    // CriarListaComandoEmpresa wrote into validarRegistro is already filled in.
                    ret = base.ExecutarOperacao();
                    if (ret != RetornoDefs.RETORNO_OK)
                    {
                        AtribuirTextoProgresso("Equipamento não registrado", 16392);
                        return ret;
                    }
                    ret = TratarArquivoFuncionario(caminhoArquivosAtualizacao);
                    // ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO is not fatal here: the excess
                    // employees are dropped, a warning is shown and the run goes on, but the final
                    // return still carries it.
                    if (ret == RetornoDefs.ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO)
                    {
                        AdicionarStatus("O número máximo de funcionários foi ultrapassado. O excesso foi ignorado.", Defs.Function.FUNCTION_ADDTEXT_TYPE_WARNING, 17207);
                        resultadoErrorMemoriaMaxima = true;
                    }
                    else if (ret != RetornoDefs.RETORNO_OK)
                    {
                        AtribuirTextoProgresso("Falha ao atualizar o arquivo de funcionários", 16393);
                        return ret;
                    }
                }
                // Rows tagged 'E' are the deletions found by the comparison with the local base.
                // They exist only in network mode, because USB mode tags every row 'U'.
                if (dsFuncionario != null && dsFuncionario.Tables.Count > 0 && dsFuncionario.Tables[0].Rows.Count > 0)
                {
                    DataRow[] rows = dsFuncionario.Tables[0].Select("Comando ='E'");
                    // At ten or more deletions, the user must confirm, with No as the default
                    // button. In web mode the prompt is skipped and the run goes on.
                    if (rows.Length >= 10)
                    {
                        if (!Comunicador.Instance.Parametros.ModoWeb
                            && MessageBox.Show(
                                string.Format("Serão deletados {0} funcionários e suas respectivas digitais. Deseja prosseguir?", rows.Length),
                                "Comunicador Brinorix REP3",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question,
                                MessageBoxDefaultButton.Button2) == DialogResult.No)
                        {
                            AtribuirTextoProgresso("Atualização cancelada pelo usuário", 16400);
                            ExibirMensagemErro(RetornoDefs.RETORNO_CANCELADO);
                            return RetornoDefs.RETORNO_CANCELADO;
                        }
                    }
                }
                // At this point every packet is already built. Only the delivery channel differs
                // between the two branches.
                if (Comunicador.Instance.Parametros.ModoUSB)
                {
                    AtribuirTextoProgresso("Gravando dados no pen drive.", 16642);
                    ret = GravarScriptPenDrive();
                }
                else
                {
                    AtribuirTextoProgresso("Atualizando equipamento via rede...", 16643);
                    ret = AtualizaViaRede();
                }
                // This step runs before ret is checked, so the local base is rewritten even when
                // delivery failed. The deleted rows are removed first, so the written file no
                // longer lists them.
                if (dsFuncionario != null && dsFuncionario.Tables.Count > 0 && dsFuncionario.Tables[0].Rows.Count > 0)
                {
                    DataRow[] rows = dsFuncionario.Tables[0].Select("Comando ='E'");
                    foreach (DataRow row in rows)
                    {
                        row.Delete();
                    }
                    // The whole employee DataSet, including rows tagged A, I, -1 or U, replaces
                    // the file at the base path.
                    dsFuncionario.WriteXml(Comunicador.Instance.ObterCaminhoBase());
                }
                if (ret != RetornoDefs.RETORNO_OK)
                {
                    return ret;
                }
                return resultadoErrorMemoriaMaxima ? RetornoDefs.ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO : RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends here. It is logged, shown to the user
                // and returned as COMUNICADOR_ERRO.
                AtribuirTextoProgresso("Não foi possível atualizar o equipamento.", 16401);
                Comunicador.Instance.LogEventos.AdicionarExcecao("Erro ao atualizar o equipamento.", ex);
                ExibirMensagemErro(ex);
                AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                return ErroDefs.COMUNICADOR_ERRO;
            }
        }

        private void AdicionarPacoteScript(Pacote pct)
        {
            // Example: command 0x14 added when the list already holds 3 packets gives the key
            // "14:0003". Count grows with every Add, so keys never repeat.
            String chave = String.Format("{0:x2}:{1:d4}",pct.Comando,scriptComandos.Count);
            scriptComandos.Add(chave,pct);
        }

        private void AdicionarPacoteScriptUSB(Pacote pct)
        {
            // Keeps row order exactly, null entries included, unlike the keyed list used for the
            // network.
            scriptFuncUSB.Add(pct);
        }

        private int TratarArquivoFuncionario(String caminhoArquivosAtualizacao)
        {
            int ret;
            Boolean resultadoErrorMemoriaMaxima = false;
            String caminhoNomeArquivo = Util.PutSlash(caminhoArquivosAtualizacao) + "Funcionarios.prv";

            // A missing employee file is not an error. The run continues with no employee packets
            // and dsFuncionario stays null.
            if (!Util.VerificarExisteArquivo(caminhoArquivosAtualizacao, "Funcionarios.prv", Comunicador.Instance.LogEventos))
            {
                AdicionarStatus("Arquivo de funcionários não localizado", Defs.Function.FUNCTION_ADDTEXT_TYPE_INFO, 17161);
                return RetornoDefs.RETORNO_OK;
            }
            AtribuirTextoProgresso("Validando arquivo de funcionários", 16644);
            AtualizacaoFuncionario atualizacaoFuncionario = new AtualizacaoFuncionario();
            // An invalid file likewise returns OK with a warning, so the rest of the update still
            // goes ahead.
            if (!atualizacaoFuncionario.ValidarArquivo(caminhoNomeArquivo))
            {
                AdicionarStatus("Arquivo de funcionários inválido", Defs.Function.FUNCTION_ADDTEXT_TYPE_WARNING, 17168);
                return RetornoDefs.RETORNO_OK;
            }
            AtribuirProgresso(1);
            AtribuirTextoProgresso("Sincronizando base...", 16645);
            Funcionario funcionario = new Funcionario();
            FuncionarioXML funcXML = new FuncionarioXML();

            // In network mode the clock's current employees are pulled first, so the file can be
            // compared with them and only the changes are sent. USB mode has no connection and
            // sends every row.
            if (!Comunicador.Instance.Parametros.ModoUSB)
            {
                // SincronizarBase connects and disconnects on its own. AtualizaViaRede opens a new
                // connection later.
                ret = SincronizarBase();
                if (ret != RetornoDefs.RETORNO_OK)
                {
                    return ret;
                }

                AtribuirProgresso(2);
                AtribuirTextoProgresso("Carregando o arquivos para comparação", 16646);
                // ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO from the loader is remembered and
                // returned at the end. Any other non-OK value stops here.
                dsFuncionario = new DataSet("FuncionariosPRV");
                funcXML.MontaXMLPadrao(dsFuncionario);
                ret = funcXML.CarregaArquivoPRV(dsFuncionario, caminhoNomeArquivo);
                if (ret == RetornoDefs.ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO)
                    resultadoErrorMemoriaMaxima = true;
                else if (ret != RetornoDefs.RETORNO_OK)
                {
                    return ret;
                }
                DataSet dsBase = new DataSet("BaseFuncionarios");
                String caminhoNomeArquivoBase = Comunicador.Instance.ObterCaminhoBase();
                // The base file written by the synchronization is required. Without it the
                // comparison cannot run, and ERRO_LERARQUIVOXML is returned.
                if (Util.VerificarExisteArquivo(caminhoNomeArquivoBase, Comunicador.Instance.LogEventos))
                {
                    ret = funcXML.CarregaArquivoXML(dsBase, caminhoNomeArquivoBase);
                    if (ret != RetornoDefs.RETORNO_OK)
                    {
                        return ret;
                    }
                }
                else
                {
                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O Arquivo para o equipamento {0} não foi corretamente lido.", Comunicador.Instance.Parametros.NumeroSerie));
                    return RetornoDefs.ERRO_LERARQUIVOXML;
                }
                AtribuirProgresso(3);
                AtribuirTextoProgresso("Comparando base.", 16647);
                // linhas is the base row count plus one. Example: 40 base rows give linhas 41 and
                // a progress maximum of 41. The loop then visits rows 0 to 39, and progress ends
                // at 41. With no base table, linhas stays 1 and the loop does not run.
                Int32 linhas = 1;
                if (dsBase.Tables.Count > 0)
                {
                    linhas = linhas + dsBase.Tables[0].Rows.Count;
                    AtribuirProgressoMaximo(linhas);
                }
                DataTable dtFuncionario = dsFuncionario.Tables[0];
                for (int itFunc = 0; itFunc < linhas - 1; itFunc++)
                {
                    DataRow rowBase = dsBase.Tables[0].Rows[itFunc];
                    // Single quotes in the Pis are doubled so the value stays inside the filter
                    // expression's quoted literal.
                    DataRow[] rows = dtFuncionario.Select(String.Format("Pis = '{0}'", rowBase["Pis"].ToString().Replace("'", "''")));
                    if (rows != null && rows.Length > 0)
                    {
                        // For each base row found in the file: if the row is unchanged and
                        // untagged, it gets "-1" and is skipped later. If it changed and is
                        // untagged, it gets "A". If it is already tagged, an extra "E" record is
                        // added for that Pis. For example, a Pis listed twice in the base finds
                        // its row already tagged on the second pass.
                        if (funcXML.CompareLinha(rows[0], rowBase))
                        {
                            if (rows[0]["Comando"].ToString() == "")
                                rows[0]["Comando"] = "-1";
                            else
                            {
                                funcionario.Pis = rowBase["Pis"].ToString();
                                ret = funcXML.AdicionarRegistro(dsFuncionario, funcionario, "E");
                                if (ret != RetornoDefs.RETORNO_OK)
                                {
                                    return ret;
                                }
                            }
                        }
                        else
                            if (rows[0]["Comando"].ToString() == "")
                            {
                                rows[0]["Comando"] = "A";
                            }
                            else
                            {
                                funcionario.Pis = rowBase["Pis"].ToString();
                                ret = funcXML.AdicionarRegistro(dsFuncionario, funcionario, "E");
                                if (ret != RetornoDefs.RETORNO_OK)
                                {
                                    return ret;
                                }
                            }
                    }
                    else
                    {
                        // A base employee missing from the file gets a deletion record.
                        funcionario.Pis = rowBase["Pis"].ToString();
                        ret = funcXML.AdicionarRegistro(dsFuncionario, funcionario, "E");
                        if (ret != RetornoDefs.RETORNO_OK)
                        {
                            return ret;
                        }
                    }
                    AtribuirProgresso(itFunc + 1);
                }
                // Rows still untagged after the loop matched no base employee, so they become
                // inclusions.
                DataRow[] rowsNovos = dtFuncionario.Select("Comando = ''");
                foreach (DataRow row in rowsNovos)
	            {
                    row["Comando"] = "I";
	            }
                AtribuirProgresso(linhas);
            }
            else
            {
                // USB branch: there is no comparison. Every file row is tagged "U" and the table
                // is sorted by PIS.
                dsFuncionario = new DataSet("FuncionariosPRV");
                funcXML.MontaXMLPadrao(dsFuncionario);
                ret = funcXML.CarregaArquivoPRV(dsFuncionario, caminhoNomeArquivo);
                if (ret == RetornoDefs.ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO)
                    resultadoErrorMemoriaMaxima = true;
                else if (ret != RetornoDefs.RETORNO_OK)
                {
                    return ret;
                }
                DataTable dt = dsFuncionario.Tables[0];
                for (int itLinha = 0; itLinha < dt.Rows.Count; itLinha++)
                {
                    dt.Rows[itLinha]["Comando"] = "U";
                }
                
                #region Ordena a tabela
                // CopyToDataTable throws on an empty sequence, so an empty table is left as it is.
                if (dt.Rows.Count != 0)
                {
                    dt = dt.Select(null, "PIS ASC").CopyToDataTable();
                }
                #endregion

                // The loaded table is replaced so dsFuncionario holds only the sorted table, and
                // CriarListaComandoFuncionarios reads it as Tables[0].
                dsFuncionario.Tables.Clear();
                dsFuncionario.Tables.Add(dt.Copy());
            }
            AtribuirTextoProgresso("Criando lista de comandos", 16648);
            // The Funcionario instance is passed along and filled again for each row.
            ret = CriarListaComandoFuncionarios(dsFuncionario, funcionario);
            if (ret != RetornoDefs.RETORNO_OK)
            {
                return ret;
            }
            if (resultadoErrorMemoriaMaxima)
                return RetornoDefs.ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO;
            return RetornoDefs.RETORNO_OK;
        }

        /// <summary>
        /// Metodo que conecta na rede e sincroniza as informacoes do relogio com o banco de dados local, com o objetivo de manter os dados locais atualizados.
        /// </summary>
        private int SincronizarBase()
        {
            // Conecta ao relógio
            int ret = RetornoDefs.RETORNO_OK;
            // In USB mode nothing is done and OK is returned.
            if (!Comunicador.Instance.Parametros.ModoUSB)
            {
                ret = ConectarRede();
                if (ret != RetornoDefs.RETORNO_OK)
                {
                    return ret;
                }
                try
                {
                    MemoryStream arquivo = null;
                    Sincronizador sincroniza = new Sincronizador();

                    // Obtem o stream de dados do relógio com as informações para atualização
                    if (!sincroniza.ObterStreamViaRede(out arquivo, true))
                    {
                        AtribuirTextoErro("Erro ao atualizar funcionário", RetornoDefs.ERRO_AT_FUNCIONARIO);
                        return RetornoDefs.ERRO_AT_FUNCIONARIO;
                    }
                    // Executa a sincronização da base de dados local
                    ret = sincroniza.GerarBaseDados(arquivo);
                    // A failed base generation shows a warning, but its code is still returned, so
                    // TratarArquivoFuncionario stops with it.
                    if (ret != RetornoDefs.RETORNO_OK)
                    {
                        AdicionarStatus("Falha ao sincronizar funcionários", Defs.Function.FUNCTION_ADDTEXT_TYPE_WARNING, 17171);
                    }
                }
                finally
                {
                    // The connection is closed on every path once it has been opened, including
                    // when an exception is thrown.
                    InterfaceNT.Desconectar();
                    // Aguarda liberação da porta (necessário para certas versões do windows)
                    System.Threading.Thread.Sleep(300);
                }
            }
            return ret;
        }
        
        private int TratarArquivoConfiguracao(String caminhoArquivosAtualizacao, bool configurarLeitores, bool configurarModelo)
        {
            // There is no separate existence check. A missing file is left to ValidarArquivo to
            // reject.
            String caminhoNomeArquivo = Util.PutSlash(caminhoArquivosAtualizacao) + "ConfiguracaoREP.ini";

            AtribuirTextoProgresso("Validando arquivo de configuração", 16649);
            AtualizacaoConfiguracao atualizacaoConfiguracao = new AtualizacaoConfiguracao();
            if (!atualizacaoConfiguracao.ValidarArquivo(caminhoNomeArquivo))
            {
                AdicionarStatus("Arquivo de configuração inválido", Defs.Function.FUNCTION_ADDTEXT_TYPE_WARNING, 17155);
                return RetornoDefs.RETORNO_OK;
            }
            // Errors while building the packets come back as ERRO_AT_EMPRESA from
            // CriarListaComandoConfiguracao.
            return CriarListaComandoConfiguracao(atualizacaoConfiguracao, configurarLeitores, configurarModelo);
        }

        private int TratarArquivoEmpresa(String caminhoArquivosAtualizacao)
        {
            // This holds the directory with a trailing slash. The file name is appended where it
            // is used.
            String caminhoNomeArquivo = Util.PutSlash(caminhoArquivosAtualizacao);
            if (!Util.VerificarExisteArquivo(caminhoArquivosAtualizacao, "Empresa.prv", Comunicador.Instance.LogEventos))
            {
                AdicionarStatus("Arquivo de empresa não localizado", Defs.Function.FUNCTION_ADDTEXT_TYPE_INFO, 17159);
                return RetornoDefs.RETORNO_OK;
            }
            AtribuirTextoProgresso("Validando arquivo de empresa", 16656);
            AtualizacaoEmpresa atualizacaoEmpresa = new AtualizacaoEmpresa();
            if (!atualizacaoEmpresa.ValidarArquivo(caminhoNomeArquivo + "Empresa.prv"))
            {
                AdicionarStatus("Arquivo de empresa inválido", Defs.Function.FUNCTION_ADDTEXT_TYPE_WARNING, 17157);
                return RetornoDefs.RETORNO_OK;
            }
            return CriarListaComandoEmpresa(caminhoNomeArquivo + "Empresa.prv");
        }

        private int GravarScriptPenDrive()
        {
            try
            {                
                // With nothing to write, the pen drive is not touched at all.
                if (scriptComandos.Count == 0 && scriptFuncUSB.Count == 0)
                {
                    return RetornoDefs.RETORNO_OK;
                }
                AtribuirTextoProgresso("Gravando dados no pendrive", 16657);
                Cursor.Current = Cursors.WaitCursor;
                AtribuirProgressoMaximo(scriptComandos.Count + scriptFuncUSB.Count);
                int resultado = 1;
                ClienteUSB cliente = new ClienteUSB();
                // The file on the pen drive is tied to the device's serial number.
                // FinalizarArquivo in the finally block closes it even when a write throws.
                cliente.InicializarArquivo(UnidadePenDrive, Comunicador.Instance.Parametros.NumeroSerie);
                try
                {
                    // Keyed packets go first, in key order, and the USB employee packets follow in
                    // row order. resultado counts from 1 so progress reaches the total after the
                    // last write.
                    foreach (KeyValuePair<String, Pacote> pct in scriptComandos)
                    {
                        cliente.GravarPacoteRequisicao(pct.Value);
                        AtribuirProgresso(resultado++);
                    }
                    foreach (Pacote pct in scriptFuncUSB)
                    {
                        cliente.GravarPacoteRequisicao(pct);
                        AtribuirProgresso(resultado++);
                    }

                    AtribuirTextoProgresso("Dados no pendrive gravado com sucesso.", 16898);
                    
                    // Only scriptComandos is cleared here. scriptFuncUSB keeps its packets.
                    scriptComandos.Clear();
                }
                finally
                {
                    cliente.FinalizarArquivo();
                    Cursor.Current = Cursors.Default;
                }
                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao(String.Format("Erro ao gravar dados no pendrive do equipamento {0}.", Comunicador.Instance.Parametros.NumeroSerie), ex);
                AdicionarStatus("Falha atualização de funcionários.", Defs.Function.FUNCTION_ADDTEXT_TYPE_WARNING, 17170);
                AtribuirTextoErro("Erro ao atualizar funcionário(pendrive)", 21297);
                return RetornoDefs.ERRO_AT_PENDRIVE;
            }
        }

        private int ConectarRede()
        {
            // On failure the message is shown here, so callers only pass the code back up.
            int resultado = InterfaceNT.Conectar();
            if (resultado != RetornoDefs.RETORNO_OK)
            {
                ExibirMensagemErro(resultado);
                AtribuirTextoProgresso("Não foi possível atualizar o equipamento.", 16402);
                return resultado;
            }
            return resultado;
        }

        private int AtualizaViaRede()
        {
            try
            {
                int numErroEnvioDeCodBarras = 0;
                // One retry budget covers the whole script, not each packet.
                int ciclosMaximo = 30;
                int idComposeMsgCorCiclo = 16918;
                string mensagemComposta = "Atualização realizada com sucesso.";

                int ret = ConectarRede();
                if (ret != RetornoDefs.RETORNO_OK)
                {
                    return ret;
                }
                try
                {

                    // Progress is rescaled to the packet count, so each reply advances it by one.
                    AtribuirProgressoMaximo(scriptComandos.Count);
                    AtribuirProgresso(0);
                    PacoteResposta pacote;
                    // Each packet is resent while the reply's command differs from the one sent,
                    // sharing a budget of 30 extra tries across the whole script. When the budget
                    // runs out before a matching reply, a CRYPTOException is thrown and caught
                    // below as a network failure.
                    foreach (KeyValuePair<String, Pacote> pct in scriptComandos)
                    {
                        pacote = InterfaceNT.EnviarRequisicao(pct.Value);
                        for (; ciclosMaximo > 0 && pct.Value.Comando != pacote.Comando; ciclosMaximo--, pacote = InterfaceNT.EnviarRequisicao(pct.Value));

                        if (pct.Value.Comando != pacote.Comando)
                        {
                            throw new CRYPTOException();
                        }
                                                   
                        IncrementarProgresso(1);
                        // Success means the reply data is exactly two bytes reading as zero, read
                        // with BitConverter in machine byte order. A reply shorter than two bytes
                        // makes ToInt16 throw below, and the catch turns that into ERRO_AT_REDE.
                        if (pacote.Dados.Length != 2 || BitConverter.ToInt16(pacote.Dados, 0) != 0)
                        {
                            Comunicador.Instance.LogEventos.AdicionarErro(String.Format("Ocorreu um erro ao atualizar o equipamento.\r\nDados enviados ao equipamento: {0}\r\nDados recebidos do equipamento: {1}", BitConverter.ToString(pct.Value.Dados, 0), BitConverter.ToString(pacote.Dados, 0)));

                            // Status 0x102 on command 0x14 is only counted and the loop goes on.
                            // Any other failure stops the script at this packet, and the packets
                            // still unsent are skipped.
                            if (pct.Value.Comando == 0x14 && BitConverter.ToInt16(pacote.Dados, 0) == 0x102)
                                numErroEnvioDeCodBarras++;
                            else
                            {
                                AtribuirTextoProgresso(string.Format("Ocorreu um erro ( {0} ) o atualizar o equipamento.", BitConverter.ToInt16(pacote.Dados, 0).ToString("x2")), 16451);
                                AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                                return ErroDefs.COMUNICADOR_ERRO;
                            }
                        }
                    }

                    // When any of those were counted, the success message shows the count and uses
                    // another text id.
                    if (numErroEnvioDeCodBarras > 0)
                    {
                        mensagemComposta = string.Format("Atualização realizada com sucesso ({0}).", numErroEnvioDeCodBarras);
                        idComposeMsgCorCiclo = 16899;
                    }

                    Comunicador.Instance.LogEventos.AdicionarInformacao(mensagemComposta);
                    AtribuirTextoProgresso(mensagemComposta, idComposeMsgCorCiclo);
                    return RetornoDefs.RETORNO_OK;
                }
                finally
                {
                    InterfaceNT.Desconectar();
                }
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao(string.Format("Erro via rede oo equipamento {0}.", Comunicador.Instance.Parametros.NumeroSerie), ex);
                AtribuirTextoProgresso("Falha na atualização do equipamento.", 16403);
                AtribuirTextoErro("Erro ao atualizar funcionário(rede)", 21298);
                return RetornoDefs.ERRO_AT_REDE;
            }
        }

        private int CriarListaComandoConfiguracao(AtualizacaoConfiguracao atualizacaoConfiguracao, bool configurarLeitores, bool configurarModelo)
        {
            try
            {
                ParametrosConfiguracoes param = null;
                Pacote req = null;
                // There are three exclusive outcomes. configurarModelo builds the model and serial
                // packets. configurarLeitores builds the reader packet. Neither builds the general
                // configuration packet.
                if (!configurarModelo)
                {
                    if (!configurarLeitores)
                    {
                        ConfigGerais config = new ConfigGerais();
                        param = atualizacaoConfiguracao.GetParametro("InicioVerao");
                        if (param != null)
                        {
                            // Slashes are stripped from the file value. If the parameter is
                            // absent, the ConfigGerais field keeps its default.
                            config.HorarioVeraoInicio = Regex.Replace(param.ValorLidoArquivo, "/", "");
                        }

                        param = atualizacaoConfiguracao.GetParametro("FimVerao");
                        if (param != null)
                        {
                            config.HorarioVeraoFim = Regex.Replace(param.ValorLidoArquivo, "/", "");
                        }

                        // The packet is added even when both parameters are absent.
                        req = FactoryPacotes.GetPacoteGravarConfigGerais(config);
                        AdicionarPacoteScript(req);
                    }

                    if (configurarLeitores)
                    {
                        // param and req are used as scratch variables and overwritten by the
                        // helper. Nothing reads them afterwards.
                        ConfigurarModoBloqueio(atualizacaoConfiguracao, ref param, ref req);
                    }

                }
                else
                {
                    ConfigurarModelo(atualizacaoConfiguracao, ref param, ref req);
                }
                AdicionarStatus("Arquivo configuração gerado com sucesso.", Defs.Function.FUNCTION_ADDTEXT_TYPE_SUCCESS, 17153);
                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao(String.Format("Erro gerar script de configuração para o equipamento {0}.", Comunicador.Instance.Parametros.NumeroSerie), ex);
                AdicionarStatus("Falha atualização de configuração.", Defs.Function.FUNCTION_ADDTEXT_TYPE_WARNING, 17154);
                AtribuirTextoErro("Erro ao atualizar empresa", RetornoDefs.ERRO_AT_EMPRESA);
                return RetornoDefs.ERRO_AT_EMPRESA;
            }
        }

        private void ConfigurarModoBloqueio(AtualizacaoConfiguracao atualizacaoConfiguracao, ref ParametrosConfiguracoes param, ref Pacote req)
        {
            ConfigLeitores configLeitores = new ConfigLeitores();

            param = atualizacaoConfiguracao.GetParametro("HabilitaDigitacao");
            if (param != null)
            {
                // Only "SIM", compared without case, enables the option. Any other value sets
                // false, and a missing parameter keeps the default.
                configLeitores.HabilitaTeclado = param.ValorLidoArquivo.Equals("SIM", StringComparison.CurrentCultureIgnoreCase);
            }
            param = atualizacaoConfiguracao.GetParametro("ModoMarcacaoBiometria");
            if (param != null)
            {
                configLeitores.FreeScan = param.ValorLidoArquivo.Equals("SIM", StringComparison.CurrentCultureIgnoreCase);
            }
            param = atualizacaoConfiguracao.GetParametro("CodigoBarras");
            if (param != null)
            {
                // Byte.Parse throws on a non-numeric or out-of-range value. The exception reaches
                // CriarListaComandoConfiguracao and returns ERRO_AT_EMPRESA.
                configLeitores.TipoCodificacaoCracha = Byte.Parse(param.ValorLidoArquivo);
            }
            param = atualizacaoConfiguracao.GetParametro("MascaraCracha");
            if (param != null)
            {
                configLeitores.MascaraCracha = param.ValorLidoArquivo;
            }
            // One reader packet is always added, even when no parameter was present.
            req = FactoryPacotes.GetPacoteGravarConfigLeitores(configLeitores);
            AdicionarPacoteScript(req);
        }

        private void ConfigurarModelo(AtualizacaoConfiguracao atualizacaoConfiguracao, ref ParametrosConfiguracoes param, ref Pacote req)
        {
            ConfigModelo configModelo = new ConfigModelo();
            // This value is used when the file has no NumeroSerie parameter.
            String numeroSerie = "00000000000000000";
            param = atualizacaoConfiguracao.GetParametro("LeitorCracha");
            if (param != null)
            {
                configModelo.LeitorCracha = Byte.Parse(param.ValorLidoArquivo);
            }
            param = atualizacaoConfiguracao.GetParametro("LeitorBiometrico");
            if (param != null)
            {
                configModelo.LeitorBiometrico = Byte.Parse(param.ValorLidoArquivo);
            }
            param = atualizacaoConfiguracao.GetParametro("NomeModelo");
            if (param != null)
            {
                configModelo.NomeModelo = param.ValorLidoArquivo;
            }
            // The model packet and the serial packet are always added as a pair. Their send order
            // comes from their command codes in the script key.
            req = FactoryPacotes.GetPacoteGravarConfigModelo(configModelo);
            AdicionarPacoteScript(req);
            param = atualizacaoConfiguracao.GetParametro("NumeroSerie");
            if (param != null)
            {
                numeroSerie = param.ValorLidoArquivo;
            }
            req = FactoryPacotes.GetPacoteGravarNumeroSerie(numeroSerie);
            AdicionarPacoteScript(req);
        }

        private int CriarListaComandoEmpresa(String caminhoNomeArquivo)
        {
            try
            {
                // The file is read with the system's default encoding.
                StreamReader stReader = new StreamReader(caminhoNomeArquivo, Encoding.Default);
                try
                {
                    // Only the first line is read, split on ';' into type, CPF/CNPJ, CEI, company
                    // name and work location. Extra columns are ignored. An empty file makes linha
                    // null and ends in the ERRO_AT_EMPRESA path.
                    String linha = stReader.ReadLine();
                    String[] colunas = linha.Split(';');
                    Empregador empregador = new Empregador();
                    for (int itCol = 0; itCol < colunas.Length; itCol++)
                    {
                        switch (itCol)
                        {
                            case 0:
                                empregador.TipoIdentificador = colunas[itCol];
                                // int.Parse throws on a non-numeric type, and the exception leads
                                // to ERRO_AT_EMPRESA. The type and CPF/CNPJ are also copied into
                                // validarRegistro.
                                validarRegistro.DadosRegistro.TipoIdentificador = int.Parse(colunas[itCol]);
                                break;
                            case 1:
                                empregador.CpfCnpj = colunas[itCol];
                                validarRegistro.DadosRegistro.CPFCNPJ = colunas[itCol];
                                break;
                            case 2:
                                empregador.Cei = colunas[itCol];
                                break;
                            case 3:
                                empregador.RazaoSocial = colunas[itCol];
                                break;
                            case 4:
                                empregador.LocalPrestacao = colunas[itCol];
                                break;
                        }
                    }
                    // The packet is built even when the line has fewer than five columns. Fields
                    // missing from the line keep their defaults.
                    Pacote emp = FactoryPacotes.GetPacoteGravarEmpregador(empregador);
                    AdicionarPacoteScript(emp);
                }
                finally
                {
                    stReader.Close();
                    stReader = null;
                }
                AdicionarStatus("Arquivo empresa gerado com sucesso.", Defs.Function.FUNCTION_ADDTEXT_TYPE_SUCCESS, 17156);
                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao(String.Format("Erro gerar script de empresa para o equipamento {0}.", Comunicador.Instance.Parametros.NumeroSerie), ex);
                AtribuirTextoErro("Erro ao atualizar empresa", RetornoDefs.ERRO_AT_EMPRESA);
                return RetornoDefs.ERRO_AT_EMPRESA;
            }
        }

        private int CriarListaComandoFuncionarios(DataSet dsFuncionario, Funcionario funcionario)
        {
            String serialPisErro = "";
            try
            {
                int registrosGravados = 0;
                // The parameter shadows the field. Rows are read from Tables[0] in their current
                // order, which is sorted by PIS in USB mode.
                for (int i = 0; i < dsFuncionario.Tables[0].Rows.Count; i++)
                {
                    // Rows tagged "-1" are unchanged from the clock and produce no packet. Every
                    // other row counts toward registrosGravados.
                    if (!dsFuncionario.Tables[0].Rows[i]["Comando"].ToString().Equals("-1"))
                    {
                        registrosGravados++;
                        // The same Funcionario instance is reused for every row, so a row with no
                        // badge gets an empty one instead of the previous row's.
                        funcionario.Pis = dsFuncionario.Tables[0].Rows[i]["Pis"].ToString();
                        // A non-empty badge keeps the 12 characters starting at index 4. Example:
                        // "0000123456789012" becomes "123456789012". A badge shorter than 16
                        // characters throws, and the outer catch fails the whole list with
                        // ERRO_AT_FUNCIONARIO.
                        if (!String.IsNullOrEmpty(dsFuncionario.Tables[0].Rows[i]["Cracha"].ToString()))
                            funcionario.Cracha = dsFuncionario.Tables[0].Rows[i]["Cracha"].ToString().Substring(4, 12);
                        else
                            funcionario.Cracha = "";
                        // Here the match is exact and case-sensitive, unlike the SIM checks in the
                        // reader configuration.
                        funcionario.UtilizaLeitorBio = dsFuncionario.Tables[0].Rows[i]["UtilizaLeitorBio"].ToString().Equals("SIM");
                        funcionario.Nome = dsFuncionario.Tables[0].Rows[i]["Nome"].ToString();
                        Pacote req;
                        try
                        {
                            // A, I, E and U select the packet type. Any other tag falls back to an
                            // alteration packet.
                            switch (dsFuncionario.Tables[0].Rows[i]["Comando"].ToString())
                            {
                                case "A":
                                    req = FactoryPacotes.GetPacoteAltFuncionario(funcionario);
                                    break;
                                case "I":
                                    req = FactoryPacotes.GetPacoteIncFuncionario(funcionario);
                                    break;
                                case "E":
                                    req = FactoryPacotes.GetPacoteExcFuncionario(funcionario.Pis);
                                    break;
                                case "U":
                                    req = FactoryPacotes.GetPacoteUSBFuncionario(funcionario);
                                    // Only a U row records its Pis, which is appended to the
                                    // serial number in the log text when a later builder call
                                    // throws.
                                    serialPisErro = funcionario.Pis;
                                    break;
                                default:
                                    req = FactoryPacotes.GetPacoteAltFuncionario(funcionario);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            Comunicador.Instance.LogEventos.AdicionarExcecao(String.Format("Erro ao gerar script de funcionário para o equipamento {0}.", Comunicador.Instance.Parametros.NumeroSerie + serialPisErro), ex);
                            req = null;
                        }
                        // A failed builder leaves req null. In USB mode the null is still queued,
                        // while in network mode it is skipped.
                        if (Comunicador.Instance.Parametros.ModoUSB)
                            AdicionarPacoteScriptUSB(req);
                        else
                        {
                            if (req != null)
                                AdicionarPacoteScript(req);
                        }
                    }
                }
                // The count includes rows whose packet failed to build, so the success status can
                // appear even when some packets were not queued.
                if (registrosGravados > 0)
                {
                    AdicionarStatus("Arquivo funcionário foi gerado com sucesso.", Defs.Function.FUNCTION_ADDTEXT_TYPE_SUCCESS, 17160);
                }
                else
                {
                    AdicionarStatus("Não há funcionários a serem atualizados.", Defs.Function.FUNCTION_ADDTEXT_TYPE_INFO, 17169);
                }
                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception )
            {
                // Any exception outside the per-row builder, such as a short badge, abandons the
                // remaining rows. Packets already queued stay in the script.
                AdicionarStatus("Falha atualização de funcionário.", Defs.Function.FUNCTION_ADDTEXT_TYPE_WARNING, 17172);
                AtribuirTextoErro("Erro ao atualizar funcionário", RetornoDefs.ERRO_AT_FUNCIONARIO);
                return RetornoDefs.ERRO_AT_FUNCIONARIO;
            }
        }
    }
}
