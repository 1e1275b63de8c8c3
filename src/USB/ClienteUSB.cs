using System;
using System.IO;
using System.Text;
using NORDARIX.Protocolo;

namespace NORDARIX.USB
{
    class ClienteUSB
    {
        #region Atributos
        private BinaryWriter writer;
        #endregion

        #region Métodos Públicos

        /// <summary>
        /// Método responsável por criar e preparar o arquivo para utilização.
        /// </summary>
        /// <param name="unidade">Caminho da pasta que pertence ao dispositivo</param>
        /// <param name="numEquipamento">Número de Série do Equipamento</param>
        public void InicializarArquivo(String unidade, String numEquipamento)
        {
            if (!Directory.Exists(unidade))
            {
                throw new ApplicationException("A unidade informada para geração do arquivo de script não existe.");
            }
            // The drive path is joined without a separator, so it must end with a backslash.
            String sArq = unidade + numEquipamento + ".upd";

            try
            {
                FileStream fsArq = new FileStream(sArq, FileMode.Create, FileAccess.Write);
                writer = new BinaryWriter(fsArq, System.Text.Encoding.GetEncoding(1252));

                //DEVE GERAR UMA LINHA COM O CONTEÚDO: 0 SS MM HH DD MM ANO COM 4 DIGITOS + ZERO À ESQUERDA
                //O BYTE NUMERO DE SERIE DO EQUIPAMENTO
                //EXEMPLO: 01012013 0002395800
                /*Dados referentes à inicialização do relógio controlador da jornada
                 * BCD: O primeiro dígito é o separador BCD utilizado no recibo: 0
                 * BCD: segundos do relógio: SS
                 * BCD: minutos do relógio: MM
                 * BCD: horas do relógio: HH
                 * BCD: dia do relógio: DD
                 * BCD: mês do relógio: MM
                 * BCD: ano do relógio com 4 dígitos: A A A A
                 * ASCII: número de série do Equipamento de comprovante eletrônico de marcação de ponto. 
                 * Não usa BCD. Não possui o dígito separador antes dele: NNNNNNNNNN
                */
                String linha = String.Format("0{0:d2}{1:d2}{2:d2}{3:d2}{4:d2}{5:d4}{6}",
                    DateTime.Now.Second,
                    DateTime.Now.Minute,
                    DateTime.Now.Hour,
                    DateTime.Now.Day,
                    DateTime.Now.Month,
                    DateTime.Now.Year,
                    numEquipamento);

                // Writing a char[] emits only the code-page 1252 bytes. Write(string) would add a
                // length prefix the clock does not expect.
                writer.Write(linha.ToCharArray());
                writer.Flush();
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Método responsável por fechar o arquivo e finalizar os processos de escrita no arquivo gerado.
        /// </summary>
        public void FinalizarArquivo()
        {
            if (writer != null)
            {
                writer.Close();
            }
        }

        /// <summary>
        /// Método responsável por gravar o pacote de requisição direto no arquivo script.
        /// </summary>
        /// <param name="requisicao">Pacote a ser gravado</param>
        public void GravarPacoteRequisicao(Pacote requisicao)
        {
            try
            {
                // Layout: start byte, command, data length low byte, data length high byte, data,
                // CRC, end byte, which is 6 bytes plus the data. Dados must hold exactly TamDados
                // bytes or the loop overruns the array. Lengths above 65535 lose their high bits.
                Byte[] packet = new Byte[6 + requisicao.TamDados];
                int pos = 0;
                packet[pos++] = 123; //Início do pacote
                packet[pos++] = requisicao.Comando;
                // The cast keeps the low byte, so a length of 300 is written as 44 then 1.
                packet[pos++] = (Byte)requisicao.TamDados;
                packet[pos++] = (Byte)(requisicao.TamDados / 256);
                foreach (byte b in requisicao.Dados)
                {
                    packet[pos++] = b;
                }
                packet[pos++] = requisicao.GetCRC();
                packet[pos] = 125; //Fim do pacote
                this.writer.Write(packet, 0, packet.Length);
            }
            catch(Exception)
            {
                //Relança a exceção
                throw;
            }

        }
        #endregion
    }
}
