/*
 * Reads pages of the equipment's working memory (MT) one request at a time while updating the
 * progress display. ExecutarOperacao connects, runs LerPaginas, and always disconnects in a
 * finally block once the connection has succeeded. LerPaginas sends, in key order, the packets
 * built by CriarScriptSincronização. The caller must set paginaInicial and paginaFinal first:
 * pages from paginaInicial up to, but not including, paginaFinal are requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;


using NORDARIX.USBDevice;
using NORDARIX.Forrm;
using NORDARIX.Defs;
using NORDARIX.NET;
using NORDARIX.Protocolo;
using NORDARIX.Modelo;
using NORDARIX.Utilitarios;
using NORDARIX.BaseDados;
using NORDARIX.Exceptions;

namespace NORDARIX.Operacoes
{
    class LerPaginaMT: FormComunicador
    {
        /// <summary>
        /// First page requested, inclusive.
        /// </summary>
        internal int paginaInicial;
        /// <summary>
        /// End page, exclusive; it is also used as the progress maximum and as the total shown in
        /// the progress text.
        /// </summary>
        internal int paginaFinal;

        protected override int ExecutarOperacao()
        {
            // Connect sits inside the outer try, so a throwing Conectar lands in the catch and
            // returns ErroDefs.COMUNICADOR_ERRO rather than escaping. A connect failure returns the device code and
            // skips Desconectar.
            AtribuirTextoProgresso( "Aguarde...", 16689 );
            AtribuirProgressoMaximo(paginaFinal);
               
            try
            {
                int retCon = InterfaceNT.Conectar();
                if (retCon != RetornoDefs.RETORNO_OK)
                {
                    ExibirMensagemErro(retCon);
                    AtribuirTextoProgresso( "Não foi possível ler dados do equipamento.", 16434);
                    return retCon;
                }
                try
                {
                    Comunicador.Instance.LogEventos.AdicionarInformacao("Iniciando leitura da MT.");
                    AtribuirProgresso(paginaFinal);
                    if (this.LerPaginas())
                    {
                        Comunicador.Instance.LogEventos.AdicionarInformacao("MT lida com sucesso.");
                        return RetornoDefs.RETORNO_OK;
                    }
 
                    AtribuirTextoProgresso( "Falha ao ler dados.", 16435);
                    return RetornoDefs.ERRO;
                }
                finally
                {
                    InterfaceNT.Desconectar();
                }
                
            }
            catch (Exception ex)
            {
                AtribuirTextoProgresso("Não foi possível ler dados do equipamento.", 16436);
                ExibirMensagemErro(ex);
                AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                return ErroDefs.COMUNICADOR_ERRO;
            }
           
        }
        /// <summary>
        /// Builds one buffer-read packet per page. Each key is the packet command in two hex digits
        /// plus a four-digit counter, for example "0a:0002" for the third packet if the command
        /// formats as "0a". When all packets share a command, the zero-padded counter keeps key
        /// order equal to insertion order for fewer than 10000 packets. If paginaInicial is not
        /// below paginaFinal, the list is empty and LerPaginas returns true without sending
        /// anything.
        /// </summary>
        public SortedList<string, Pacote> CriarScriptSincronização()
        {
            SortedList<string, Pacote> script = new SortedList<String, Pacote>();

            for (short i = (short) paginaInicial; i < paginaFinal; i++)
            {
                Pacote pacote = FactoryPacotes.GetPacoteLerBufferMT( i, 0, 264);
                String key = String.Format("{0:x2}:{1:d4}", pacote.Comando, script.Count);
                script.Add(key, pacote);
            }
            return script;
        }
        /// <summary>
        /// Returns true only if every request completes. The first exception, from building the
        /// script or from any request, is logged and becomes false, so reading stops at that page.
        /// ExecutarOperacao then reports "Falha ao ler dados." and returns RetornoDefs.ERRO instead
        /// of reaching its catch.
        /// </summary>
        public bool LerPaginas()
        {
            int qtdRegistros = 0;
            try
            {
                SortedList<String, Pacote> script = CriarScriptSincronização();
                foreach (KeyValuePair<String, Pacote> kvp in script)
                {
                    // One-based count of pages sent, used both in the text and as the progress
                    // value.
                    qtdRegistros++;
                    AtribuirTextoProgresso(String.Format(">> dados da pagina {0}/{1}.", qtdRegistros, paginaFinal), 16673);
                    PacoteResposta resposta = InterfaceNT.EnviarRequisicao(kvp.Value);
                    resposta.GetBufferPacote();
                    AtribuirProgresso(qtdRegistros);
                    AtribuirTextoProgresso( String.Format("<< dados da pagina {0}/{1}.", qtdRegistros, paginaFinal), 16674);

                }
              
                return true;

            }
            catch (Exception ex)
            {

                Comunicador.Instance.LogEventos.AdicionarExcecao("Não foi possível a memoria do REP.", ex);
                return false;
            }
            
          

        }
    }
}
