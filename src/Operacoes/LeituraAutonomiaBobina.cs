/*
 * Reports how many receipts the printer roll can still produce. ExecutarOperacao connects through
 * InterfaceNT, reads three counters with LerInformacoesBobina, estimates the remainder with
 * TotalComprovantes and shows the results as status lines. The counters live in fields, so
 * TotalComprovantes only gives a fresh result after LerInformacoesBobina has succeeded. After a
 * successful connect, the finally block disconnects on every path.
 */
using NORDARIX.Defs;
using NORDARIX.Exceptions;
using NORDARIX.Forrm;
using NORDARIX.NET;
using NORDARIX.Protocolo;
using System;
using System.Runtime.CompilerServices;

namespace NORDARIX.Operacoes
{
    internal class LeituraAutonomiaBobina : FormComunicador
    {
        /// <summary>
        /// Roll length is shown in metres by dividing by 10000, so the code treats it as tenths of
        /// a millimetre; 35 is a line height in that unit, and 9 is the lines per receipt used when
        /// no counts exist.
        /// </summary>
        public const uint ALTURA_LINHA_COMPROVANTE = 35u;
        public const uint TAMANHO_MEDIO_COMPROVANTE = 9u;

        private uint totalLinhasImpressas;
        private uint totalComprovantesImpressos;
        private uint tamanhoBobinaEm_mm;
        private uint totalComprovantesRestantes;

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
                    AtribuirTextoProgresso("Não foi possível obter a autonomia de comprovantes do equipamento.", 16388);
                    return retorno;
                }
                try
                {
                    AtribuirProgresso(1);
                    // Pauses 400 ms after connecting, before the first request.
                    System.Threading.Thread.Sleep(400);
                    if (!LerInformacoesBobina())
                    {
                        AtribuirTextoProgresso("Não foi possível obter a autonomia de comprovantes do equipamento.", 16388);
                        return RetornoDefs.ERRO;
                    }
                    totalComprovantesRestantes = TotalComprovantes();
                    AtribuirTextoProgresso(string.Format("Autonomia da bobina do equipamento nº {0} foi obtida com sucesso", Comunicador.Instance.Parametros.NumeroSerie), 16913);
                    AdicionarStatus(string.Format("Autonomia de comprovantes: {0} ", totalComprovantesRestantes), -1, 17299);
                    AdicionarStatus(string.Format("Tamanho da bobina restante: {0} metros", tamanhoBobinaEm_mm / 10000u), -1, 17300);
                    // A zero counter is shown as the text "< 12" instead of a number.
                    AdicionarStatus("Quantidade de comprovantes impressos: " + (totalComprovantesImpressos > 0u ? totalComprovantesImpressos.ToString() : "< 12"), -1, 17301);
                    // The average keeps its fraction; e.g. 700 lines over 40 receipts gives
                    // 35 * 700 / 40 / 10 = 61.25 mm.
                    AdicionarStatus("Tamanho médio do comprovante: " + (totalComprovantesImpressos > 0u ? string.Format("{0:n2} mm", 35f * totalLinhasImpressas / totalComprovantesImpressos / 10f) : "---"), -1, 17302);
                    Comunicador.Instance.Parametros.TimeOut = "i";
                    return RetornoDefs.RETORNO_OK;
                }
                finally
                {
                    InterfaceNT.Desconectar();
                }
            }
            catch (Exception ex)
            {
                AtribuirTextoProgresso("Não foi possível obter a data e a hora do equipamento.", ErroDefs.ERR_COLETANDO_DATAHORA);
                ExibirMensagemErro(ex);
                AtribuirTextoErro("Erro no comunicador", ErroDefs.COMUNICADOR_ERRO);
                return ErroDefs.COMUNICADOR_ERRO;
            }
        }

        public bool LerInformacoesBobina()
        {
            // Requests 264 bytes of buffer 8 from offset 0, and the whole reply packet must be 269
            // bytes. The counters sit at packet offsets 4, 8 and 12, read in the machine's byte
            // order by BitConverter. On any other length the fields keep their old values and
            // false is returned, while request exceptions reach ExecutarOperacao's catch.
            Pacote pctRequisicao = FactoryPacotes.GetPacoteLerBufferMT(8, 0, 264);
            AtribuirTextoProgresso("Lendo informações...", 0);
            PacoteResposta pacoteResposta = InterfaceNT.EnviarRequisicao(pctRequisicao);
            byte[] dados = pacoteResposta.GetBufferPacote();
            if (dados.Length == 269)
            {
                totalLinhasImpressas = BitConverter.ToUInt32(dados, 4);
                totalComprovantesImpressos = BitConverter.ToUInt32(dados, 8);
                tamanhoBobinaEm_mm = BitConverter.ToUInt32(dados, 12);
            }
            else
                return false;
            return true;
        }

        public uint TotalComprovantes()
        {
            // Lines per receipt is an integer quotient: 700 lines over 40 receipts gives 17, so a
            // roll of 350000 yields 350000 / (35 * 17) = 588 receipts. With either counter 0 the
            // divisor is 35 * 9 = 315.
            uint linhasPorComprovante = (totalComprovantesImpressos != 0U && totalLinhasImpressas != 0U) ? totalLinhasImpressas / totalComprovantesImpressos : TAMANHO_MEDIO_COMPROVANTE;
            return tamanhoBobinaEm_mm / (ALTURA_LINHA_COMPROVANTE * linhasPorComprovante);
        }
    }
}
