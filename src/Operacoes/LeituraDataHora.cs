/*
 * Reads the equipment's date and time and shows it as progress text, overriding ExecutarOperacao
 * from FormComunicador. It connects through InterfaceNT, then formats the serial number from
 * Comunicador.Instance.Parametros with InterfaceNT.InfoEquipamento.DataHora, and disconnects in a
 * finally block. A failed connect returns its own code, and any exception is reported and mapped
 * to ErroDefs.COMUNICADOR_ERRO.
 */
using System;
using System.Threading;
using NORDARIX.Defs;
using NORDARIX.Forrm;
using NORDARIX.NET;

namespace NORDARIX.Operacoes {

    /// <summary>
    /// Operação de leitura da data-hora do relógio
    /// </summary>
    internal class LeituraDataHora : FormComunicador {
                
        protected override int ExecutarOperacao() {

            AtribuirTextoProgresso("Aguarde...", ErroDefs.ERR_ESPERA_COMANDO);
            AtribuirProgressoMaximo(1);

            try {
                int retorno = InterfaceNT.Conectar();
                // A non-OK connect code is shown and returned unchanged; Desconectar is not called
                // here because the inner try has not been entered yet.
                if (retorno != RetornoDefs.RETORNO_OK) {
                    ExibirMensagemErro(retorno);
                    AtribuirTextoProgresso("Não foi possível obter a data e a hora do equipamento.", 16388);
                    return retorno;
                }

                try {

                    AtribuirProgresso(1);
                    Thread.Sleep(400);
                    AtribuirTextoProgresso(String.Format("Horário do REP nº {0}: {1} {2}",
                                                         Comunicador.Instance.Parametros.NumeroSerie,
                                                         InterfaceNT.InfoEquipamento.DataHora.ToShortDateString(),
                                                         InterfaceNT.InfoEquipamento.DataHora.ToShortTimeString()), 16913);
                return RetornoDefs.RETORNO_OK;
                } finally {
                    // Runs on both the normal return and any exception from the formatting, so the
                    // link closes before the outer catch reports.
                    InterfaceNT.Desconectar();
                }
            }
            catch (Exception e) {
                // Catches exceptions from Conectar or from the inner block, and returns
                // COMUNICADOR_ERRO whatever the exception was.
                AtribuirTextoProgresso("Não foi possível obter a data e a hora do equipamento.", ErroDefs.ERR_COLETANDO_DATAHORA);
                ExibirMensagemErro(e);
                AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                return ErroDefs.COMUNICADOR_ERRO;
            }

            }   
        }
    }
