/*
 * Reads the clock's public key over one connection. ExecutarOperacao connects through InterfaceNT,
 * sends the read-public-key packet and keeps the reply's data in chavePublica. It disconnects in a
 * finally block whether or not the request succeeds. Progress text and the result code report each
 * outcome: a failed connect returns its own code, and any exception returns
 * ErroDefs.COMUNICADOR_ERRO.
 */
using System;
using NORDARIX.Defs;
using NORDARIX.Forrm;
using NORDARIX.NET;
using NORDARIX.Protocolo;

namespace NORDARIX.Operacoes
{
    /// <summary>
    /// Operação que lê a chave pública do relógio.
    /// </summary>
    internal class ObterChavePublica : FormComunicador
    {
        /// <summary>
        /// Empty until a read succeeds; a request that throws leaves the value it had before.
        /// </summary>
        private byte[] chavePublica = new byte[0];

        public byte[] ChavePublica
        {
            get { return chavePublica; }
        }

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
                    AtribuirTextoProgresso("Não foi possível obter a chave pública do equipamento.", 16449);
                    return retorno;
                }

                try
                {
                    chavePublica = InterfaceNT.EnviarRequisicao(FactoryPacotes.GetPacoteLerChavePublica()).Dados;
                    AtribuirProgresso(1);
                    AtribuirTextoProgresso(String.Format("Chave pública do REP nº {0} obtida com sucesso.", Comunicador.Instance.Parametros.NumeroSerie), 16922);
                    return RetornoDefs.RETORNO_OK;
                }
                finally
                {
                    // Runs even when the request throws, so the connection is closed before the
                    // outer catch reports the error.
                    InterfaceNT.Desconectar();
                }
            }
            catch (Exception e)
            {
                AtribuirTextoProgresso("Não foi possível obter a chave pública do equipamento.", 16449);
                ExibirMensagemErro(e);
                AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                return ErroDefs.COMUNICADOR_ERRO;
            }
        }
    }
}
