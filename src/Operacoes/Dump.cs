/*
 * Reads the MRP pages from the equipment one request at a time over a connection, and reports
 * progress and the outcome through the form it extends. Pages answered with a crypto or
 * authentication error are requested again after a short pause. The connection is always closed
 * once it has been opened, and any exception becomes COMUNICADOR_ERRO.
 */
using System;

namespace NORDARIX.Operacoes
{
    class Dump : Forrm.FormComunicador
    {
        /// <summary>
        /// Number of pages, requested with indexes 0 to 9. The progress maximum is this plus 2, and
        /// the loop advances progress 10 times.
        /// </summary>
        private int totalPaginaMRP = 10;

        protected override int ExecutarOperacao()
        {
            AtribuirTextoProgresso("Gerando Dump da MRP...",
                0x4114);
            AtribuirProgressoMaximo(totalPaginaMRP + 2);
            int backoff = 30; // numero de tentativas no caso do REP não responder na hora
            try
            {
                int retorno = NET.InterfaceNT.Conectar();
                // A failed connection returns its own code without entering the try whose finally
                // disconnects.
                if (retorno != Defs.RetornoDefs.RETORNO_OK)
                {
                    ExibirMensagemErro(retorno);
                    AtribuirTextoProgresso("Não foi possível efetuar a Dump.",
                        0x4018);
                    return retorno;
                }
                try
                {
                    int i = 0;
                    // backoff counts consecutive error replies for the current page and is reset
                    // to 30 after each good page. So a single page may be retried 30 times, 200 ms
                    // apart (about 6 seconds), before CRYPTOException ends the dump.
                    while (i < totalPaginaMRP && backoff > 0)
                    {
                        Protocolo.PacoteResposta resposta = NET.InterfaceNT.EnviarRequisicao(
                            Protocolo.FactoryPacotes.GetPacoteLerPaginaMRP(i));
                        
                        if ((resposta.Comando == Protocolo.ProtocoloDefs.COMANDO_ERRO_CRYPTO) || (resposta.Comando == Protocolo.ProtocoloDefs.COMANDO_ERRO_AUTENTICACAO))
                        {
                            backoff--;
                            Comunicador.Instance.LogEventos.AdicionarInformacao("Numero de tentativa coleta: " + backoff.ToString());
                            System.Threading.Thread.Sleep(200);
                        }
                        else
                        {
                            i++;
                            backoff = 30;
                            IncrementarProgresso(1);
                            // só pra validar a resposta.
                            resposta.GetBufferPacote();
                        }
                    }
                    // The exception thrown here is caught below and returned as COMUNICADOR_ERRO,
                    // like any other failure.
                    if (backoff <= 0)
                        throw new Exceptions.CRYPTOException();
                    Comunicador.Instance.LogEventos.AdicionarMensagem("Dump realizada com sucesso.");
                    AtribuirTextoProgresso("Dump realizada com sucesso.",
                        (0x4208));
                    AdicionarStatus("Dump realizada com sucesso",
                        0,
                        (0x4360));
                    return Defs.RetornoDefs.RETORNO_OK;
                }
                finally
                {
                    NET.InterfaceNT.Desconectar();
                }
            }
            catch (Exception ex)
            {
                AtribuirTextoProgresso("Não foi possível efetuar o Dump.",
                    0x4019);
                ExibirMensagemErro(ex);
                Comunicador.Instance.LogEventos.AdicionarExcecao("Erro Dump", ex);
                AtribuirTextoErro("Erro no comunicador", Defs.ErroDefs.COMUNICADOR_ERRO);
                return Defs.ErroDefs.COMUNICADOR_ERRO;
            }
        }

    }
}
