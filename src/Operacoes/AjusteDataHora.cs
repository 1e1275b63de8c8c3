/*
 * Sets the clock's date and time to the computer's. It connects through InterfaceNT, sends one
 * write packet carrying DateTime.Now and reads the clock's answer code from the reply. Once the
 * connection is open it is closed in a finally. Any exception, including one from Conectar,
 * becomes COMUNICADOR_ERRO with its message shown.
 */
using System;
using NORDARIX.Defs;
using NORDARIX.Forrm;
using NORDARIX.NET;
using NORDARIX.Protocolo;

namespace NORDARIX.Operacoes
{
    /// <summary>
    /// Operação que ajusta a data e a hora do relógio para as do computador.
    /// </summary>
    internal class AjusteDataHora : FormComunicador
    {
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
                    AtribuirTextoProgresso("Não foi possível ajustar a data e a hora do equipamento.", 16448);
                    // A failed connection returns the connection's own code, not COMUNICADOR_ERRO.
                    return retorno;
                }

                try
                {
                    // Captured once, so the success text shows the time that was sent, not a time
                    // read back from the clock.
                    DateTime dataHora = DateTime.Now;
                    PacoteResposta resposta = InterfaceNT.EnviarRequisicao(FactoryPacotes.GetPacoteGravarDataHora(dataHora));
                    // The bar fills as soon as the reply arrives, before its result is checked.
                    AtribuirProgresso(1);
                    short resultado = resposta.GetDadosReader().ReadInt16();
                    if (resultado != RetornoDefs.RETORNO_OK)
                    {
                        // The result is shown in hex: 10 prints as "0a".
                        AtribuirTextoProgresso(string.Format("Ocorreu um erro ( {0} ) ao ajustar a data e a hora do equipamento.", resultado.ToString("x2")), 16448);
                        AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                        return ErroDefs.COMUNICADOR_ERRO;
                    }
                    AtribuirTextoProgresso(String.Format("Horário do REP nº {0} ajustado para: {1} {2}",
                                                         Comunicador.Instance.Parametros.NumeroSerie,
                                                         dataHora.ToShortDateString(),
                                                         dataHora.ToShortTimeString()), 16920);
                    return RetornoDefs.RETORNO_OK;
                }
                finally
                {
                    InterfaceNT.Desconectar();
                }
            }
            catch (Exception e)
            {
                AtribuirTextoProgresso("Não foi possível ajustar a data e a hora do equipamento.", 16448);
                ExibirMensagemErro(e);
                AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                return ErroDefs.COMUNICADOR_ERRO;
            }
        }
    }
}
