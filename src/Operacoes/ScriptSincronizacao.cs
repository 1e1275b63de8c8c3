/*
 * Builds the synchronization script for the device's database and writes it to a file on the pen
 * drive, named after the serial number, advancing the progress bar one step per packet. The sorted
 * list of request packets comes from Sincronizador; ClienteUSB must be initialized before writing
 * and is finalized in a finally. Any exception ends as COMUNICADOR_ERRO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NORDARIX.Forrm;
using NORDARIX.BaseDados;
using NORDARIX.USB;
using System.Threading;
using NORDARIX.Protocolo;

namespace NORDARIX.Operacoes
{
    class ScriptSincronizacao : FormComunicador
    {
        protected override int ExecutarOperacao()
        {
            AtribuirTextoProgresso("Gerando arquivo de script para sincronização...", 16675);
            AtribuirProgressoMaximo(1);

            try
            {
                Sincronizador  sincronizador = new Sincronizador();
                ClienteUSB     clienteUSB    = new ClienteUSB();
                // SortedList enumerates by key, so packets are written in key order, not in
                // creation order.
                SortedList<String, Pacote> scriptSincronizacao = sincronizador.CriarScriptSincronização();

                AtribuirProgressoMaximo(scriptSincronizacao.Count);
                clienteUSB.InicializarArquivo(UnidadePenDrive, NORDARIX.Comunicador.Instance.Parametros.NumeroSerie);
                try
                {
                    foreach (KeyValuePair<string,Pacote> item in scriptSincronizacao)
                    {
                        clienteUSB.GravarPacoteRequisicao(item.Value);
                        IncrementarProgresso(1);
                    }
                }
                finally
                {
                    // Runs even when a write throws, so the file is finalized before the exception
                    // reaches the catch.
                    clienteUSB.FinalizarArquivo();
                }

                Thread.Sleep(1000);
                AtribuirTextoProgresso("Arquivo de script para sincronização gerado com sucesso.", 16915);
                NORDARIX.Comunicador.Instance.LogEventos.AdicionarMensagem("O script para sincronização da base de dados do equipamento foi gerado com sucesso.");
                return Defs.RetornoDefs.RETORNO_OK;
            }
            catch (Exception error)
            {
                // Catches failures from any step, including building the script before the file is
                // opened.
                AtribuirTextoProgresso("Não foi possível efetuar a coleta.", 16439);
                ExibirMensagemErro(error);
                AtribuirTextoErro("Erro no comunicador", Defs.ErroDefs.COMUNICADOR_ERRO);
                return Defs.ErroDefs.COMUNICADOR_ERRO;
            }
        }

        
    }
}
