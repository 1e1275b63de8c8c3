/*
 * Backs up fingerprint templates from the device into a local file and restores them from such a
 * file, as chosen by DadoExtra: "b" means backup, "r" means restore, and any other value opens the
 * management form. A backup connects, loads the user list, then requests each template by
 * biometric id and writes one record per user after a header. A restore checks the file, connects,
 * reads the header, then sends employee records followed by supervisor records, retrying failed
 * writes. The methods share the reused record buffer regFuncionario and the counters
 * totalDigitais, totalResponsaveis and totalAlerta, which one step fills and a later step reads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using NORDARIX.Forrm;
using NORDARIX.BaseDados;
using NORDARIX.Modelo;
using NORDARIX.GB;
using NORDARIX.Protocolo;
using NORDARIX.NET;

namespace NORDARIX.Operacoes
{
    /// <summary>
    /// Runs as a FormComunicador operation through the overridden ExecutarAntesDaOperacao and
    /// ExecutarOperacao hooks, and also offers backup, restore and test-file generation through the
    /// public IGerenciamentoBiometrico methods.
    /// </summary>
    class GerenciamentoBiometrico : FormComunicador, IGerenciamentoBiometrico
    {
        /// <summary>
        /// One record buffer reused throughout: backup sets its Pis and clears its templates per
        /// user, restore and test generation refill it on each file read, and ExecutarOperacao
        /// swaps in a fresh instance at the start of each run.
        /// </summary>
        private RegistroFuncionarioBio regFuncionario = new RegistroFuncionarioBio();
        /// <summary>
        /// Filled through a ref argument by CarregarListaUsuarios, and only when not in USB mode;
        /// the backup loop walks it in order and writes one file record per entry.
        /// </summary>
        private List<Funcionario> listaFuncionariosBiometricos;
        /// <summary>
        /// Template count: during backup it comes from the loaded user list and goes into the file
        /// header; during restore it is copied from the file header and later reported as part of
        /// quantidadeDigitais.
        /// </summary>
        private int totalDigitais;
        /// <summary>
        /// Number of supervisors among the list entries; the backup header subtracts it from the
        /// list size, so a list of 12 with 2 supervisors records 10 employees and 2 supervisors.
        /// </summary>
        private int totalResponsaveis;
        /// <summary>
        /// Protecao para nao ir alem das TOTAL_TENTATIVAS_OBTER_ENVIAR_TEMPLATE tentativas
        /// </summary>
        private const int TOTAL_TENTATIVAS_OBTER_ENVIAR_TEMPLATE = 10;
        
        /// <summary>
        /// Total templates declared for a generated test file; the record count is this value
        /// divided by the number of templates in the sample record.
        /// </summary>
        private const int TOTAL_DIGITAIS_ARQUIVO_TESTE = 3000;

        /// <summary>
        /// Counts records skipped during restore because the device rejected them with a
        /// non-retryable code; any value above zero makes the run report a partial restore.
        /// </summary>
        private int totalAlerta;

        /// <summary>
        /// The form is shown only for DadoExtra values other than "r" or "b", compared
        /// case-insensitively, so file backup and restore run without it; DadoExtra must be
        /// non-null here because Equals is called on it.
        /// </summary>
        protected override void ExecutarAntesDaOperacao()
        {
            Comunicador.Instance.Parametros.TimeOut = "i"; // Passar o timeout definido na biometria para evitar problemas no POST.

            if (!Comunicador.Instance.Parametros.DadoExtra.Equals("r", StringComparison.CurrentCultureIgnoreCase)
                && !Comunicador.Instance.Parametros.DadoExtra.Equals("b", StringComparison.CurrentCultureIgnoreCase))
            {
                FGerenciamentoBiometrico form = new FGerenciamentoBiometrico();
                form.ExecuteForm(pnlClient, this);
            }
        }

        /// <summary>
        /// Validates the target path and runs the backup or restore chosen by DadoExtra, returning
        /// true only when that operation succeeds; ExecutarOperacao maps every false result to
        /// ERRO_DIRETORIOINVALIDO, including failures that come from the device rather than the
        /// path.
        /// </summary>
        private bool executaBackupRestoreWeb()
        {
            String caminhoDoArquivo = Comunicador.Instance.Parametros.CaminhoArquivo;
            // The path must have at least 3 characters and an existing directory. Otherwise the
            // caller reports failure with ERRO_DIRETORIOINVALIDO.
            if (caminhoDoArquivo != null && caminhoDoArquivo.Length >= 3)
            {
                // Only the containing directory has to exist: for "C:\bkp\digitais.bcm" it checks
                // "C:\bkp". For a root such as "C:\", GetDirectoryName returns null,
                // Directory.Exists(null) is false, and the method fails.
                String diretorio = Path.GetDirectoryName(caminhoDoArquivo);
                if ((String.IsNullOrEmpty(caminhoDoArquivo)) || (!Directory.Exists(diretorio)))
                    return false;

                // A successful restore splits into three outcomes from its out values: nothing in
                // the file, some records skipped (partial), or no record skipped.
                if (Comunicador.Instance.Parametros.DadoExtra.Equals("r", StringComparison.CurrentCultureIgnoreCase)) // Restore.
                {
                    AtribuirTextoProgresso("Restaurando backup de digitais.", 16663);
                    int alertas;
                    int quantidadeDigitais;
                    // False here covers a missing file, a failed connection and a device error
                    // past the retry limit; EfetuarRestoreDigitais catches its own exceptions and
                    // returns false for them too.
                    if (EfetuarRestoreDigitais(caminhoDoArquivo, out alertas, out quantidadeDigitais))
                    {
                        // quantidadeDigitais is the header's template count plus its supervisor
                        // count, so zero means the file declared neither.
                        if (quantidadeDigitais == 0)
                        {
                            Comunicador.Instance.LogEventos.AdicionarInformacao("Não há digitais a serem restauradas.");
                            AtribuirTextoProgresso("Não há digitais a serem restauradas.", 16917);
                        }
                        else
                        {
                            if (alertas > 0)
                            {
                                Comunicador.Instance.LogEventos.AdicionarAlerta("Digitais restauradas parcialmente.");
                                AtribuirTextoProgresso("As digitais foram restauradas parcialmente. Consulte log para detalhes.", 16905);
                            }
                            else
                            {
                                Comunicador.Instance.LogEventos.AdicionarInformacao("Restore das digitais realizado com sucesso!!!");
                                AtribuirTextoProgresso("Restore das digitais realizado com sucesso!!!", 16921);
                            }
                        }
                    }
                    else
                        return false;
                }
                else if (Comunicador.Instance.Parametros.DadoExtra.Equals("b", StringComparison.CurrentCultureIgnoreCase)) // Backup.
                {
                    AtribuirTextoProgresso("Lendo digitais do(s) usuário(s)...", 16661);
                    // EfetuarBackupDigitais connects and disconnects by itself and shows its own
                    // error message before returning false.
                    if (EfetuarBackupDigitais(caminhoDoArquivo))
                    {
                        Comunicador.Instance.LogEventos.AdicionarInformacao("Backup de Digitais realizado com sucesso!!!");
                        AtribuirTextoProgresso("Backup das digitais realizado com sucesso!!!", 16928);
                    }
                    else
                        return false;
                }
                else
                    return false;
            }
            else
                return false;

            return true;

        }


        /// <summary>
        /// A fresh buffer keeps templates from an earlier run out of this one. For any DadoExtra
        /// other than "r" or "b", nothing runs here and the literal 1 is returned.
        /// </summary>
        protected override int ExecutarOperacao()
        {
            this.regFuncionario = new RegistroFuncionarioBio();
            if (Comunicador.Instance.Parametros.DadoExtra.Equals ("r", StringComparison.CurrentCultureIgnoreCase) || 
                Comunicador.Instance.Parametros.DadoExtra.Equals ("b", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!executaBackupRestoreWeb())
                {
                    AtribuirTextoProgresso("Falha ao executar Backup/Restore Web. Verifique o caminho informado.", 16454);
                    return Defs.RetornoDefs.ERRO_DIRETORIOINVALIDO;
                }
                else
                    return Defs.RetornoDefs.RETORNO_OK;
            }
                
            return 1;
        }


        /// <summary>
        /// Conecta na REDE do equipamento.
        /// </summary>
        /// <returns>ersultado da conexão.</returns>
        private int ConectarRede()
        {
            // Tenta conectar na REDE
            int result = InterfaceNT.Conectar();
            // The error is shown and the progress text is set here, and the code is still
            // returned; callers compare it with RETORNO_OK and stop on any other value.
            if (result != Defs.RetornoDefs.RETORNO_OK)
            {
                this.ExibirMensagemErro(result);
                this.AtribuirTextoProgresso("Não foi possível acessar o equipamento.", 16416);
                return result;
            }

            return result;
        }

        /// <summary>
        /// Needs CarregarListaUsuarios to have filled listaFuncionariosBiometricos, totalDigitais
        /// and totalResponsaveis first. Writes the header, then for each user reads every template
        /// by biometric id and appends one record. Returns false when retries run out (device code
        /// in erroCode, file deleted) or when a record write fails (default code, file kept);
        /// exceptions are rethrown to the caller.
        /// </summary>
        private Boolean LerDigitaisREPGravarArquivo(String caminhoNomeArquivo, out int erroCode)
        {
            try
            {
                Int16 erro;
                // Target file: a path longer than 3 characters is split into directory and file
                // name; a shorter one, such as "C:\", creates <NumeroSerie>.bcm beside the
                // executing assembly instead.
                Biometria arquivoBio    = new NORDARIX.GB.Biometria();
                // Reported when a record write fails; it is replaced by the device's status only
                // when reading a template runs out of retries.
                erroCode = Defs.RetornoDefs.ERRO_EXECUTAR_BACKUP_DIGITAL;

                // Cria o arquivo de gravacao
                if (caminhoNomeArquivo.Length > 3)
                    arquivoBio.CriarArquivo(Path.GetDirectoryName(caminhoNomeArquivo), Path.GetFileName(caminhoNomeArquivo));
                else
                    arquivoBio.CriarArquivo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Comunicador.Instance.Parametros.NumeroSerie + ".bcm");

                // The finally resets the progress bar and closes the file on every exit from this
                // block, including the success return.
                try
                {
                    
                    // Counts are cast to ushort without a check, so values above 65535 wrap around
                    // in the header.
                    arquivoBio.QtdDigitais              = (ushort)this.totalDigitais;
                    arquivoBio.QtdDigitaisPorFuncionario = Biometria.QTD_MAX_DIGITAIS;
                    arquivoBio.QtdFuncionarios          = (ushort)(listaFuncionariosBiometricos.Count - totalResponsaveis);
                    arquivoBio.QtdResponsaveis          = (ushort)(this.totalResponsaveis);
                    arquivoBio.TamanhoTemplate          = Biometria.TAM_DIGITAL;
                    arquivoBio.GravarCabecalho();

                    // One extra step beyond the users, completed only after the last record is
                    // written.
                    AtribuirProgressoMaximo(listaFuncionariosBiometricos.Count + 1);
                    AtribuirTextoProgresso("Lendo digitais do(s) usuário(s)...", 16661);

                    // Realiza o backup das digitais.
                    Pacote requisicaoBioPacote;
                    PacoteResposta respostaDigitalPacote;
                    int i = 0;
                    int erroSequencial = 0;
                    for (; i < this.listaFuncionariosBiometricos.Count; i++)
                    {
                        this.AtribuirProgresso(i + 1);
                        // Setting the PIS and clearing the templates keeps the previous user's
                        // templates out of this record, since the buffer is reused.
                        this.regFuncionario.Pis = this.listaFuncionariosBiometricos[i].Pis;
                        regFuncionario.ApagarDigitais();

                        for (int j = 0; j < this.listaFuncionariosBiometricos[i].IdsBiometricos.Count; j++)
                        {
                            requisicaoBioPacote = FactoryPacotes.GetPacoteLerDigital(listaFuncionariosBiometricos[i].IdsBiometricos[j]); // Lê a digital do funcionário pelo PIS.
                            respostaDigitalPacote = InterfaceNT.EnviarRequisicao(requisicaoBioPacote);

                            // The response data starts with an Int16 status; GetDadosReader
                            // returns the same cached reader, so the ReadBytes below continues
                            // right after that status.
                            erro = respostaDigitalPacote.GetDadosReader().ReadInt16();
                            if (erro != Defs.RetornoDefs.RETORNO_OK)
                            {
                                // Decrementing j repeats the same biometric id on the next pass;
                                // erroSequencial counts consecutive failures and resets on any
                                // success.
                                erroSequencial++;
                                j--;
                            }
                            else
                            {
                                Byte[] digital = respostaDigitalPacote.GetDadosReader().ReadBytes(Biometria.TAM_REGISTRO_BIO);
                                regFuncionario.AddDigital(digital);
                                erroSequencial = 0;
                            }

                            // Caso o número de retentativas passar do limite.
                            if (erroSequencial > TOTAL_TENTATIVAS_OBTER_ENVIAR_TEMPLATE)
                            {
                                // With a limit of 10 and a strict greater-than check, the eleventh
                                // consecutive failed read aborts the backup; the status prints in
                                // hex after "Erro 0", so 0x1A shows as "Erro 01A".
                                Comunicador.Instance.LogEventos.AdicionarErro("Erro 0" + erro.ToString("X") + " ao ler as digitais do usuário de PIS: " + regFuncionario.Pis);
                                AtribuirTextoProgresso("Erro 0" + erro.ToString("X") + " ao ler as digitais do usuário de PIS: " + regFuncionario.Pis, 16417);
                                AtribuirProgressoMaximo(0);
                                // The partial file is closed and deleted so no incomplete backup
                                // is left behind.
                                erroCode = erro;
                                arquivoBio.FecharArquivo();
                                arquivoBio.ApagarArquivo();
                                return false;
                            }
                        }

                        // On a write failure the method returns without deleting the file, and
                        // erroCode keeps ERRO_EXECUTAR_BACKUP_DIGITAL.
                        if (!arquivoBio.GravarRegistro(regFuncionario))
                        {
                            AtribuirTextoProgresso("Erro ao gravar digital no arquivo!!!", 16418);
                            return false;
                        }
                    }
                    AtribuirProgresso(listaFuncionariosBiometricos.Count + 1);
                    return true;
                }
                finally
                {
                    AtribuirProgressoMaximo(0);
                    arquivoBio.FecharArquivo();
                }
            }
            catch (Exception error)
            {
                // Rethrown so that EfetuarBackupDigitais logs the exception, shows it and returns
                // false.
                throw error;
            }
        }
        /// <summary>
        /// Carrega a lista de usuarios do REP/DB.
        /// </summary>
        /// <returns>Resultado da operacao</returns>
        private Boolean CarregarListaUsuarios(out int erroCode)
        {
            // Every false return leaves this default code, and progress runs over three steps. In
            // USB mode nothing is loaded and true is returned, which leaves the list and counts as
            // they were before.
            erroCode = Defs.RetornoDefs.ERRO_CARREGAR_LISTA_BACKUP_DIGITAL;
            try
            {
                AtribuirProgressoMaximo(3);
                AtribuirTextoProgresso("Carregando lista de usuários...", Defs.ErroDefs.ERR_DEBUG);

                if (!NORDARIX.Comunicador.Instance.Parametros.ModoUSB)
                {
                    this.AtribuirProgresso(1);
                    MemoryStream stmArquivo;
                    MemoryStream stmResponsaveis;

                    Sincronizador sincronizador = new Sincronizador();
                    this.AtribuirProgresso(2);
                    // Three steps, each with its own message on failure: the user stream, the
                    // supervisor stream, then both merged into the list, with totalDigitais and
                    // totalResponsaveis set through out arguments.
                    if (!sincronizador.ObterStreamViaRede(out stmArquivo, true))
                    {
                        AtribuirTextoProgresso("Não foi possível carregar a lista de usuários...", 16419);
                        return false;
                    }

                    if (!sincronizador.ObterStreamResponsavel(out stmResponsaveis))
                    {
                        AtribuirTextoProgresso("Não foi possível carregar a lista de responsáveis.", 16420);
                        return false;
                    }
                    if (!sincronizador.ObterListaUsuariosBiometricos(stmArquivo, stmResponsaveis, ref this.listaFuncionariosBiometricos, out totalDigitais, out this.totalResponsaveis))
                    {
                        AtribuirTextoProgresso("Não foi possível carregar a lista de usuários...", 16421);
                        return false;
                    }

                    AtribuirTextoProgresso("Lista de usuários carregada (" + (this.listaFuncionariosBiometricos.Count).ToString() + ")", 16679);
                    AtribuirProgresso(3);
                }

                return true;
            }
            catch (Exception error)
            {
                throw error;
            }
        }

        #region IGerenciamentoBiometrico Members
        /// <summary>
        /// Efetua o backup das digitais do usuário.
        /// </summary>
        /// <param name="caminhoNomeArquivo">Caminho completo do arquivo de biometrias gerado pelo programa do cliente.</param>
        /// <returns>TRUE para sucesso na operação.</returns>
        public Boolean EfetuarBackupDigitais(String caminhoNomeArquivo)
        {
            // Set just before each false return so that the finally, which runs after
            // disconnecting, shows erroCode; exceptions take the outer catch path instead.
            Boolean erro = false;
            int erroCode = -1;
            try
            {
                try
                {
                    AtribuirProgressoMaximo(0);
                    Comunicador.Instance.LogEventos.AdicionarInformacao("Iniciando o Backup de digitais do REP " + Comunicador.Instance.Parametros.NumeroSerie);

                    erroCode = Defs.RetornoDefs.RETORNO_OK;

                    // Lê a lista de usuário no REP ou no DB.
                    // Ao final desta operação o array de listaFuncionariosBiometricos estará populado.
                    erroCode = ConectarRede();
                    // A failed connection leaves its code in erroCode for the finally to show.
                    if (erroCode != Defs.RetornoDefs.RETORNO_OK)
                    {
                        Comunicador.Instance.LogEventos.AdicionarInformacao("Erro " + erroCode + " ao conectar no REP");
                        erro = true;
                        return false;
                    }

                    // On failure erroCode receives ERRO_CARREGAR_LISTA_BACKUP_DIGITAL; the list
                    // must be loaded before any template is read.
                    if (!this.CarregarListaUsuarios(out erroCode))
                    {
                        erro = true;
                        return false;
                    }

                    if (!LerDigitaisREPGravarArquivo(caminhoNomeArquivo, out erroCode))
                    {
                        erro = true;
                        return false;
                    }

                    AtribuirTextoProgresso("Backup de digitias realizado com sucesso!!!", 16422);
                    Comunicador.Instance.LogEventos.AdicionarInformacao("O Backup de digitais do REP " + Comunicador.Instance.Parametros.NumeroSerie +" foi realizado com sucesso.");
                    return true;
                }
                finally
                {
                    // Disconnecting is attempted on every exit, even after a failed connection; an
                    // exception from it is logged and swallowed, so it cannot replace the result
                    // being returned.
                    try
                    {
                        InterfaceNT.Desconectar();
                    }
                    catch
                    {
                        Comunicador.Instance.LogEventos.AdicionarInformacao("Falha ao se desconectar do equipamento.");
                    }

                    if (erro)
                        ExibirMensagemErro(erroCode);

                    System.Threading.Thread.Sleep(300);
                }
            }
            catch (Exception error)
            {
                AtribuirTextoProgresso("Não foi possível realizar o Backup das digitais.", 16423);
                Comunicador.Instance.LogEventos.AdicionarExcecao("Erro ao realizar Backup de Digitais", error);
                ExibirMensagemErro(error);
                
                return false;
            }
        }
        /// <summary>
        /// Lê o arquivo e grava no REP.
        /// </summary>
        /// <param name="caminhoNomeArquivo">Caminho completo do arquivo de biometrias gerado pelo programa do cliente.</param>
        /// <returns>Sucesso na operação</returns>
        private Boolean LerDigitaisArquivoGravarREP(String caminhoNomeArquivo)
        {
            // Starts this run's skip count at zero; totalDigitaisLidas spans both phases, so the
            // progress bar continues from the employee total into the supervisor records.
            this.totalAlerta = 0;
            int totalDigitaisLidas = 0;
            int erroCode = 0;

            try
            {
                Boolean erro = false;
                // Shared end-of-file flag: the employee phase reads until LerRegistro sets it, and
                // the supervisor phase resets it and reads until LerRegistroResp sets it.
                Boolean fimArquivo = false;
                AtribuirTextoProgresso("Restaurando backup de digitais.", 16663);

                Biometria arquivoBiometrico = new Biometria();
                try
                {
                    // The header must be read before any record; its counts drive the early exit
                    // below and decide which phases run.
                    arquivoBiometrico.AbrirArquivoLeitura(Path.GetDirectoryName(caminhoNomeArquivo), Path.GetFileName(caminhoNomeArquivo));
                    
                    // >>>Lê o cabeçalho do arquivo
                    // Obtém os parâmetros iniciais para a operação.
                    arquivoBiometrico.LerCabecalho();
                    // Informa ao progresso a barra de progresso.
                    AtribuirProgressoMaximo(arquivoBiometrico.QtdDigitais);
                    // Copied for EfetuarRestoreDigitais, which reports their sum as
                    // quantidadeDigitais.
                    this.totalDigitais     = arquivoBiometrico.QtdDigitais;
                    this.totalResponsaveis = arquivoBiometrico.QtdResponsaveis;

                    // A file that declares no templates and no supervisors returns true at once;
                    // the finally still closes the file and disconnects.
                    if ((arquivoBiometrico.QtdDigitais == 0) && (arquivoBiometrico.QtdResponsaveis == 0))
                    {
                        AtribuirTextoProgresso("Não há digitais a serem restauradas.", 16917);
                        Comunicador.Instance.LogEventos.AdicionarInformacao("Não há digitais a serem restauradas.");
                        return true;
                    }
                    //<<<
                    //>>>Grava as digitais dos FUNCIONÁRIOS no arquivo.
                    if (!this.GravarRegistroBioFuncionariosREP(ref totalDigitaisLidas, ref fimArquivo, arquivoBiometrico, out erroCode))
                    {
                        erro = true;
                        return false;
                    }
                    //<<<
                    //>>>Grava as digitais dos RESPONSÁVEIS no arquivo.
                    if (!this.GravarRegistroBioResponsaveis(ref totalDigitaisLidas, ref fimArquivo, arquivoBiometrico, out erroCode))
                    {
                        erro = true;
                        return false;
                    }

                    if (this.totalAlerta > 0)
                    {
                        AtribuirTextoProgresso("As digitais foram restauradas parcialmente. Consulte log para detalhes.", 16905);
                        Comunicador.Instance.LogEventos.AdicionarInformacao("Digitais restauradas parcialmente.");
                    }
                    else 
                    {
                        AtribuirTextoProgresso("Digitais restauradas com sucesso!!!", 16912);
                        Comunicador.Instance.LogEventos.AdicionarInformacao("Digitais restauradas com sucesso.");
                    }

                    return true;
                }
                finally
                {
                    // Runs on every exit: closes the file, disconnects the connection opened by
                    // EfetuarRestoreDigitais, pauses 300 ms, then shows erroCode if a phase
                    // failed.
                    arquivoBiometrico.FecharArquivo();
                    InterfaceNT.Desconectar();
                    System.Threading.Thread.Sleep(300);

                    if (erro)
                        ExibirMensagemErro(erroCode);
                }
            }
            catch (Exception error)
            {
                // Rethrown to EfetuarRestoreDigitais, which logs the exception, shows it and
                // returns false.
                throw error;
            }
        }


        /// <summary>
        /// Sends only the first template of each supervisor record, while progress still adds the
        /// record's full template count. Records without templates are skipped without a request. A
        /// retryable device error resends the same record; erroSequencial resets only after a
        /// success, not at each new record.
        /// </summary>
        private Boolean GravarRegistroBioResponsaveis(ref int totalDigitaisLidas, ref Boolean fimArquivo, Biometria arquivoBiometrico, out int erroCode)
        {
            erroCode = Defs.RetornoDefs.ERRO_EXECUTAR_RESTORE_RESP_DIGITAL;
            try
            {
                int erroSequencial = 0;
                Boolean erro;

                // With no supervisors in the header, no supervisor record is read.
                if (arquivoBiometrico.QtdResponsaveis == 0)
                    return true;

                Comunicador.Instance.LogEventos.AdicionarInformacao("Restaurando as digitais dos responsáveis.");
                AtribuirTextoProgresso("Restaurando backup dos responsáveis.", 16664);
                // The employee phase leaves the flag set, so it must be cleared before reading on.
                fimArquivo = false;
                Pacote gravarRegistroBioPacote;
                PacoteResposta respostaPacote;
                Int16 erro16;
                
                while (!fimArquivo)
                {
                    // Leio o registro de um responsável.
                    arquivoBiometrico.LerRegistroResp(this.regFuncionario, out fimArquivo);

                    // erro drives the retry loop: it is set true to enter, cleared at the start of
                    // each pass, and set true again only for a retryable device error.
                    erro = true;
                    while (erro)
                    {
                        erro = false;
                        // A record without templates sends nothing, and the loop ends because erro
                        // stays false.
                        if (this.regFuncionario.getDigitais().Count != 0)
                        {
                            gravarRegistroBioPacote = FactoryPacotes.GetPacoteGravarRegistroBioResp(regFuncionario.Pis, regFuncionario.getDigitais()[0]);
                            respostaPacote = InterfaceNT.EnviarRequisicao(gravarRegistroBioPacote);

                            erro16 = respostaPacote.GetDadosReader().ReadInt16();
                            if (erro16 != Defs.RetornoDefs.RETORNO_OK)
                            {
                                // RET_RESPONSAVEL_NAO_CADASTRADO means the supervisor is not
                                // registered on the device. The record is skipped with an alert,
                                // and since erro is false, continue leaves the retry loop.
                                if (erro16 == ProtocoloDefs.RET_RESPONSAVEL_NAO_CADASTRADO)
                                {
                                    Comunicador.Instance.LogEventos.AdicionarInformacao("O responsável " + regFuncionario.Pis + " não esta cadastrado no REP e por isso a digital não pode ser restaurada.");
                                    totalAlerta++;
                                    continue;
                                }
                                else
                                {
                                    // The check runs before the increment, so with a limit of 10
                                    // the eleventh consecutive failure aborts with the device's
                                    // code.
                                    if (erroSequencial >= TOTAL_TENTATIVAS_OBTER_ENVIAR_TEMPLATE)
                                    {
                                        Comunicador.Instance.LogEventos.AdicionarErro("Erro 0" + erro16.ToString("X") + " ao restaurar digital de responsável");
                                        AtribuirProgressoMaximo(0);
                                        AtribuirTextoProgresso("Erro 0" + erro16.ToString("X") + " ao restaurar digital do responsável", 16424);
                                        erroCode = erro16;
                                        return false;
                                    }
                                    else
                                    {
                                        erroSequencial++;
                                        erro = true;
                                    }
                                }
                            }

                            if (!erro)
                            {
                                // Running total across both phases, used as the progress position.
                                totalDigitaisLidas = totalDigitaisLidas + this.regFuncionario.getDigitais().Count;
                                this.AtribuirProgresso(totalDigitaisLidas);
                                erroSequencial = 0;
                            }
                        }
                    }
                }
                Comunicador.Instance.LogEventos.AdicionarInformacao("Digitais dos responsáveis restauradas.");
                return true;
            }
            catch (Exception error)
            {
                throw error;
            }
        }

        /// <summary>
        /// Sends every template of an employee record in one request. The response's command byte
        /// must match the request's: up to 30 resends try to get a match, and a lasting mismatch
        /// throws CRYPTOException. Device errors other than the two skip codes resend the whole
        /// record, and the consecutive-failure count restarts for each new record.
        /// </summary>
        private Boolean GravarRegistroBioFuncionariosREP(ref int totalDigitaisLidas, ref Boolean fimArquivo, Biometria arquivoBiometrico, out int erroCode)
        {
            erroCode = Defs.RetornoDefs.ERRO_EXECUTAR_RESTORE_FUNC_DIGITAL;
            try
            {
                int erroSequencial = 0;
                // Progress text suffix that cycles through ".", ".." and "..." as records are
                // written.
                String status =".";
                int numRetentativas = 30;
                Boolean erro;
                // No employees in the header means no record is read here, and the flag stays
                // false for the supervisor phase.
                if (arquivoBiometrico.QtdFuncionarios == 0)
                    return true;

                Comunicador.Instance.LogEventos.AdicionarInformacao("Restaurando as digitais dos funcionários.");
                while (!fimArquivo)
                {
                    // Lê um registro de um funcionário.
                    arquivoBiometrico.LerRegistro(regFuncionario, out fimArquivo);
                    // Each record starts with a fresh failure count.
                    erroSequencial = 0;

                    erro = true;
                    while (erro)
                    {
                        erro = false;
                        if (regFuncionario.getDigitais().Count != 0)
                        {
                            Pacote gravarRegistroBioPacote = FactoryPacotes.GetPacoteGravarRegistroBioFunc(regFuncionario.Pis, regFuncionario.getDigitais());
                            PacoteResposta respostaPacote = InterfaceNT.EnviarRequisicao(gravarRegistroBioPacote);
                            // A response whose command byte differs from the request's is not
                            // taken as its answer; the request is resent while the budget lasts.
                            while (gravarRegistroBioPacote.Comando != respostaPacote.Comando && numRetentativas > 0)
                            {
                                respostaPacote = InterfaceNT.EnviarRequisicao(gravarRegistroBioPacote);
                                numRetentativas--;
                            }

                            if (gravarRegistroBioPacote.Comando != respostaPacote.Comando)
                            {
                                // The exception travels up through the rethrows to
                                // EfetuarRestoreDigitais, which logs it and returns false; the
                                // finally in LerDigitaisArquivoGravarREP still closes the file and
                                // disconnects.
                                throw new NORDARIX.Exceptions.CRYPTOException();
                            }
                            // The budget is restored for the next request; this line is reached
                            // only after a matching response.
                            numRetentativas = 30;


                            // The first Int16 of the data is the device status.
                            Int16 erro16 = respostaPacote.GetDadosReader().ReadInt16();
                            if (erro16 != Defs.RetornoDefs.RETORNO_OK)
                            {
                                // RET_MT_FUNC_NAO_CAD means not registered on the device, and
                                // RET_MT_QTD_DIG_FUNC_EXCEDIDA means the maximum number of
                                // fingerprints was reached. Both skip the record with an alert
                                // instead of retrying.
                                if (erro16 == ProtocoloDefs.RET_MT_FUNC_NAO_CAD)
                                {
                                    Comunicador.Instance.LogEventos.AdicionarInformacao("O funcionário " + regFuncionario.Pis + " não esta cadastrado no REP e por isso a digital não pode ser restaurada.");
                                    totalAlerta++;
                                    continue;
                                }
                                else if (erro16 == ProtocoloDefs.RET_MT_QTD_DIG_FUNC_EXCEDIDA)
                                {
                                    Comunicador.Instance.LogEventos.AdicionarInformacao("O funcionário " + regFuncionario.Pis + " atingiu o número máximo de digitais.");
                                    totalAlerta++;
                                    continue;
                                }
                                else
                                {
                                    // Same limit as for supervisors: the eleventh consecutive
                                    // failure on one record returns false with the device's code.
                                    if (erroSequencial >= TOTAL_TENTATIVAS_OBTER_ENVIAR_TEMPLATE)
                                    {
                                        Comunicador.Instance.LogEventos.AdicionarErro("Erro 0" + erro16.ToString("X") + " ao restaurar digital do usuário de PIS: " + regFuncionario.Pis);
                                        AtribuirProgressoMaximo(0);
                                        erroCode = erro16;
                                        AtribuirTextoProgresso("Erro 0" + erro16.ToString("X") + " ao restaurar digital do usuário de PIS: " + regFuncionario.Pis, 16452);
                                        return false;
                                    }
                                    else
                                    {
                                        erroSequencial++;
                                        erro = true;
                                    }
                                }
                            }

                            if (!erro)
                            {

                                totalDigitaisLidas = totalDigitaisLidas + this.regFuncionario.getDigitais().Count;
                                AtribuirTextoProgresso("Gravando digitais" + status, 16665);
                                // Trace: "." is shown and becomes "..", then "..."; at length 3 it
                                // resets to "" and becomes "." again.
                                if (status.Length == 3)
                                {
                                    status = "";
                                }
                                status = status + ".";
                                this.AtribuirProgresso(totalDigitaisLidas);
                                erroSequencial = 0;
                            }
                        }
                    }
                }
                // Final progress position after the last record.
                this.AtribuirProgresso(totalDigitaisLidas);
                Comunicador.Instance.LogEventos.AdicionarInformacao("Digitais dos funcionários restauradas.");
                return true;
            }
            catch (Exception error)
            {
                throw error;
            }
        }
        /// <summary>
        /// Efetua o Restore das digitais no REP.
        /// </summary>
        /// <param name="caminhoNomeArquivo">Caminho completo do arquivo de biometrias gerado pelo programa do cliente.</param>
        /// <returns>TRUE se efetuou com sucesso.</returns>
        public Boolean EfetuarRestoreDigitais(String caminhoNomeArquivo, out int alertas, out int quantidadeDigitais)
        {
            // Outputs start at zero, so every false return reports no alerts and no templates.
            alertas = 0;
            quantidadeDigitais = 0;
            
            try
            {
                int erro = Defs.RetornoDefs.RETORNO_OK;

                AtribuirProgressoMaximo(0);

                AtribuirTextoProgresso("Iniciando o restore de digitais...", 16672);
                Comunicador.Instance.LogEventos.AdicionarInformacao("Iniciando o restore das digitais do REP " + Comunicador.Instance.Parametros.NumeroSerie +".");
                // Checked before connecting, so a missing file never opens a device connection.
                if (!NORDARIX.Utilitarios.Util.VerificarExisteArquivo(caminhoNomeArquivo, Comunicador.Instance.LogEventos))
                {
                    AtribuirTextoProgresso("Arquivo de backup não localizado.", 16435);
                    return false;
                }

                // Tenta conectar no REP
                erro = ConectarRede();
                if (erro != Defs.RetornoDefs.RETORNO_OK)
                {
                    Comunicador.Instance.LogEventos.AdicionarInformacao("Erro " + erro + " ao conectar no REP.");
                    return false;
                }

                // Cleared so counts from an earlier run cannot reach the outputs;
                // LerDigitaisArquivoGravarREP sets them from the file header.
                totalDigitais     = 0;
                totalResponsaveis = 0;
                totalAlerta = 0;
                // Lê o arquivo e grava no REP.
                if (!LerDigitaisArquivoGravarREP(caminhoNomeArquivo))
                    return false;

                alertas              = this.totalAlerta;
                // Sum of the header's template count and its supervisor count: 120 templates and 4
                // supervisors give 124.
                quantidadeDigitais   = this.totalDigitais + this.totalResponsaveis;

                return true;
            }
            catch (Exception error)
            {
                AtribuirTextoProgresso("Não foi possível realizar o restore das digitais.", 16450);
                Comunicador.Instance.LogEventos.AdicionarExcecao("Erro ao realizar restore de Digitais.", error);
                ExibirMensagemErro(error);
                return false;
            }
        }

        /// <summary>
        /// Reads the first employee record of an existing backup, then writes
        /// &lt;NumeroSerie&gt;2.bcm beside the executing assembly, holding copies of that record
        /// under sequential PIS values. Returns false when the source declares no employees; the
        /// same Biometria object is used for writing after its read is closed.
        /// </summary>
        public Boolean GerarArquivoTesteBiometrico(String caminhoNomeArquivo)
        {
            AtribuirTextoProgresso("Gerando arquivo...", 16678);
            Boolean fimArquivo;
            Biometria arquivoBiometricoDados = new Biometria();
            try
            {
                arquivoBiometricoDados.AbrirArquivoLeitura(Path.GetDirectoryName(caminhoNomeArquivo), Path.GetFileName(caminhoNomeArquivo));
                // Ler o cabeçalho do arquivo
                arquivoBiometricoDados.LerCabecalho();
                if (arquivoBiometricoDados.QtdFuncionarios == 0)
                    return false;
                
                arquivoBiometricoDados.LerRegistro(regFuncionario, out fimArquivo);
            }
            finally
            {
                arquivoBiometricoDados.FecharArquivo();
            }
            Biometria arquivoBiometrico = arquivoBiometricoDados;
            arquivoBiometrico.CriarArquivo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), Comunicador.Instance.Parametros.NumeroSerie+"2.bcm");
            int totalFuncionarios;
            int indice;
            
            try
            {
                // Integer division: with 4 templates per record this gives 750 records; with 7 it
                // gives 428 records (2996 templates) while the header still says 3000. A sample
                // record with no templates raises DivideByZeroException.
                totalFuncionarios = TOTAL_DIGITAIS_ARQUIVO_TESTE / regFuncionario.getDigitais().Count;
                indice = 1;

                arquivoBiometrico.QtdDigitais             = TOTAL_DIGITAIS_ARQUIVO_TESTE;
                arquivoBiometrico.QtdDigitaisPorFuncionario= Biometria.QTD_MAX_DIGITAIS;
                arquivoBiometrico.QtdFuncionarios         = (ushort) totalFuncionarios;
                arquivoBiometrico.QtdResponsaveis         = 0;
                arquivoBiometrico.TamanhoTemplate         = Biometria.TAM_DIGITAL;
                arquivoBiometrico.GravarCabecalho();
                while (totalFuncionarios > 0)
                {
                   
                    // Index 1 becomes "000000000001"; every record keeps the templates of the
                    // sample.
                    regFuncionario.Pis = (indice++).ToString().PadLeft(12, '0');
                    // A failed write stops generation with false; the finally still closes the
                    // file.
                    if (!arquivoBiometrico.GravarRegistro(this.regFuncionario))
                    {
                        AtribuirTextoProgresso("Erro ao gerar arquivo de digital!!!", 16425);
                        return false;
                    }
                    totalFuncionarios--;

                }
                return true;
            }
            finally
            {
                arquivoBiometrico.FecharArquivo();
            }
        }
        #endregion

    }
}
