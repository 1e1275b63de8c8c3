/*
 * Rebuilds the communicator's database for the current equipment from a file on the pen drive. The
 * file is named after the equipment's serial number with a .ret extension. The code checks that
 * the file exists, passes a stream of it to Sincronizador.GerarBaseDados and, on success, reports
 * how many employees the equipment has registered. Every failure path sets a progress text, shows
 * an error and returns ErroDefs.COMUNICADOR_ERRO: a missing file, an invalid-stream result or any
 * exception. Success returns RetornoDefs.RETORNO_OK.
 */
using System;
using System.Net.Sockets;
using System.IO;
using System.Threading;
using NORDARIX.Defs;
using NORDARIX.Forrm;
using NORDARIX.NET;
using NORDARIX.Protocolo;
using NORDARIX.Exceptions;
using NORDARIX.Modelo;
using NORDARIX.Utilitarios;
using NORDARIX.BaseDados;



namespace NORDARIX.Operacoes
{
    class Sincronizacao : FormComunicador
    {
      
        protected override int ExecutarOperacao()
        {
            AtribuirTextoProgresso( String.Format("Sincronizando base de dados para o REP nº {0}.",Comunicador.Instance.Parametros.NumeroSerie),16676);
            // A single step, so one IncrementarProgresso call fills the bar.
            AtribuirProgressoMaximo(1);

            try
            {
     
                // With serial number 123, the file looked for is "123.ret" in the pen drive unit
                // path.
                String arquivoRet = Util.PutSlash(UnidadePenDrive) + Comunicador.Instance.Parametros.NumeroSerie + ".ret";
                // Verifica se existe o arquivo de Source Data
                if (!File.Exists(arquivoRet))
                {
                  
                    // The user sees ERRO_SINC_ARQ_NAO_ENCONTRADO, but the method returns
                    // COMUNICADOR_ERRO like every other failure here.
                    ExibirMensagemErro(RetornoDefs.ERRO_SINC_ARQ_NAO_ENCONTRADO);

                    AtribuirTextoProgresso(String.Format("Não foi possível sincronizar a base de dados para o REP nº {0}.",Comunicador.Instance.Parametros.NumeroSerie), 16440);
                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("Não foi possível sicronizar a base para o REP nº {0}. Arquivo não encontrado",Comunicador.Instance.Parametros.NumeroSerie));
                    AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                    return ErroDefs.COMUNICADOR_ERRO;
                }

                // The same instance is read again afterwards for QtdFuncionariosCadastrados, so it
                // must outlive GerarBaseDados.
                Sincronizador sincronizador = new Sincronizador();
                
                // Only ERRO_SINC_STREAM_INVALIDO counts as failure; any other result continues as
                // success.
                if (sincronizador.GerarBaseDados(File.Open(arquivoRet, FileMode.Open)) == RetornoDefs.ERRO_SINC_STREAM_INVALIDO)
                {
                    ExibirMensagemErro(RetornoDefs.ERRO_SINC_STREAM_INVALIDO);
                    AtribuirTextoProgresso(String.Format("Não foi possível sincronizar a base de dados para o REP nº {0}.", Comunicador.Instance.Parametros.NumeroSerie), 16441);
                    Comunicador.Instance.LogEventos.AdicionarErro("Não foi possível sicronizar a base de dados do comunicador.");
                    AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                    return ErroDefs.COMUNICADOR_ERRO;
                }

                // Completes the one-step bar, then blocks the calling thread for one second before
                // the success text.
                IncrementarProgresso(1);
                Thread.Sleep(1000);

                AtribuirTextoProgresso(String.Format("Base de dados para o REP nº {0} sincronizada com sucesso!", Comunicador.Instance.Parametros.NumeroSerie), 16916);

                // A count of zero gets its own message instead of "Total ... 0".
                if (sincronizador.QtdFuncionariosCadastrados == 0)
                {
                    AdicionarStatus("O equipamento não possui funcionários cadastrados.", 0, 17296);
                }
                else
                {
                    AdicionarStatus(String.Format("Total de funcionários cadastrados no equipamento: {0}.", sincronizador.QtdFuncionariosCadastrados), 0, 17297);
                }
                Comunicador.Instance.LogEventos.AdicionarMensagem( String.Format("Base de dados para o REP nº {0} sincronizada com sucesso!", Comunicador.Instance.Parametros.NumeroSerie));
                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
                // Also reached when File.Open fails, for example if the file is removed or locked
                // after the Exists check, and when GerarBaseDados throws.
                AtribuirTextoProgresso( String.Format("Não foi possível sincronizar a base de dados para o REP nº {0}.", Comunicador.Instance.Parametros.NumeroSerie),16448);
                ExibirMensagemErro(ex);
                AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                return ErroDefs.COMUNICADOR_ERRO;
            }
           
        }
    }
}
