/*
 * Collects the clock's records into an AFD file. After connecting, it reads the employer,
 * positions the MRP read pointer at the first record to learn how many bytes there are, and writes
 * the header. It then requests records one at a time, counting each before writing it and undoing
 * the count when the write fails. This goes on until the expected bytes are read or a reply brings
 * no record. The footer follows, then the header is written a second time, and the per-type totals
 * are listed as status lines. Any exception returns COMUNICADOR_ERRO.
 */
using System;
using NORDARIX.AFDFile;
using NORDARIX.Defs;
using NORDARIX.Forrm;
using NORDARIX.Modelo;
using NORDARIX.NET;
using NORDARIX.Protocolo;

namespace NORDARIX.Operacoes
{
    /// <summary>
    /// Operação que lê o empregador e todos os registros da MRP do relógio e grava o arquivo AFD em
    /// CaminhoColeta.
    /// </summary>
    internal class Coleta : FormComunicador
    {
        /// <summary>
        /// Reads the MRP from its first record.
        /// </summary>
        private const byte LEITURA_COMPLETA = 0;

        /// <summary>
        /// A record reply holds the result (2 bytes) and one reserved byte before the record, whose
        /// flag is at AFD's POS_FLAG.
        /// </summary>
        private const int TAM_CABECALHO_REGISTRO = 3;

        protected override int ExecutarOperacao()
        {
            AtribuirTextoProgresso("Aguarde...", ErroDefs.ERR_ESPERA_COMANDO);
            AtribuirProgressoMaximo(1);

            try
            {
                int retorno = InterfaceNT.Conectar();
                if (retorno != RetornoDefs.RETORNO_OK)
                {
                    ExibirMensagemErro(retorno);
                    AtribuirTextoProgresso("Não foi possível efetuar a coleta.", 16406);
                    // A failed connection returns its own code before any file is opened.
                    return retorno;
                }

                try
                {
                    AtribuirTextoProgresso("Lendo empregador...", 16666);
                    Empregador empregador = FactoryModelo.getEmpregador(InterfaceNT.EnviarRequisicao(FactoryPacotes.GetPacoteLerEmpregador()));
                    PonteiroMRP ponteiro = FactoryModelo.getPonteiroMRP(InterfaceNT.EnviarRequisicao(FactoryPacotes.GetPacotePosicionaMRPLeitura(LEITURA_COMPLETA)));

                    AFD afd = new AFD();
                    afd.Abrir(Comunicador.Instance.Parametros.CaminhoColeta, "");
                    try
                    {
                        afd.GravarCabecalho(empregador);
                        AtribuirTextoProgresso("Coletando registros...", 16667);
                        // The bar counts record bytes, so its maximum is the total the pointer
                        // reported.
                        AtribuirProgressoMaximo(ponteiro.TotalBytesLeitura);
                        int bytesLidos = 0;
                        while (bytesLidos < ponteiro.TotalBytesLeitura)
                        {
                            PacoteResposta registro = InterfaceNT.EnviarRequisicao(FactoryPacotes.GetPacoteLerRegistroMRP(LEITURA_COMPLETA));
                            // A reply without a record ends the reading.
                            if (registro.TamDados <= TAM_CABECALHO_REGISTRO)
                                break;
                            // Only record bytes count: a reply of 41 bytes adds 38, so with a
                            // total of 380, ten such replies end the loop.
                            bytesLidos += registro.TamDados - TAM_CABECALHO_REGISTRO;
                            // Counted before writing; when GravarRegistro reports failure the
                            // count is taken back, so that record stays out of the totals.
                            afd.SomarContador(registro);
                            if (!afd.GravarRegistro(registro))
                                afd.SubtrairContador(registro);
                            AtribuirProgresso(bytesLidos);
                        }
                        afd.GravarRodape();
                        afd.GravarCabecalho(empregador, true);
                    }
                    finally
                    {
                        // Closes the file even when a request throws, before the outer finally
                        // drops the connection.
                        afd.FecharArquivo();
                    }

                    AtribuirTextoProgresso("Coleta concluída com sucesso!", 16903);
                    // Read after the file is closed; the lines with tipo -1 are data lines under
                    // this summary.
                    AdicionarStatus(String.Format("{0} registros coletados em {1}", afd.TotalRegistros, afd.PastaDestino), Function.FUNCTION_ADDTEXT_TYPE_SUCCESS, 17242);
                    AdicionarStatus(String.Format("Empresa: {0}", afd.TotalRegistrosEmpresa), -1, 17243);
                    AdicionarStatus(String.Format("Marcações de ponto: {0}", afd.TotalRegistrosPonto), -1, 17244);
                    AdicionarStatus(String.Format("Ajustes do relógio: {0}", afd.TotalRegistrosAjusteRTC), -1, 17245);
                    AdicionarStatus(String.Format("Funcionários: {0}", afd.TotalRegistrosFuncionario), -1, 17246);
                    AdicionarStatus(String.Format("Eventos sensíveis: {0}", afd.TotalRegistrosEventoSensivel), -1, 17247);
                    Comunicador.Instance.LogEventos.AdicionarMensagem(String.Format("Coleta concluída com sucesso. {0} registros coletados.", afd.TotalRegistros));
                    return RetornoDefs.RETORNO_OK;
                }
                finally
                {
                    InterfaceNT.Desconectar();
                }
            }
            catch (Exception e)
            {
                AtribuirTextoProgresso("Não foi possível efetuar a coleta.", 16407);
                ExibirMensagemErro(e);
                AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                return ErroDefs.COMUNICADOR_ERRO;
            }
        }
    }
}
