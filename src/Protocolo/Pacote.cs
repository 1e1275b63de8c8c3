using System;

namespace NORDARIX.Protocolo
{
    /// <summary>
    /// Pacote de requisição do protocolo: comando, dados e a assinatura (Tag) de 128 bytes.
    /// </summary>
    public class Pacote
    {
        private ushort tamDados;
        private byte[] dados = new byte[0];
        private byte[] tag = new byte[128];

        public byte Comando { get; set; }

        /// <summary>
        /// Setting the size makes Dados exactly that long, keeping the bytes already there.
        /// </summary>
        public ushort TamDados
        {
            get { return tamDados; }
            set
            {
                tamDados = value;
                Array.Resize(ref dados, value);
            }
        }

        public byte[] Dados
        {
            get { return dados; }
        }

        /// <summary>
        /// Assinatura SHA256withRSA do pacote (FactoryPacotes.GetTagPacote).
        /// </summary>
        public byte[] Tag
        {
            get { return tag; }
        }

        /// <summary>
        /// Frame sent to the clock: 123, command, size LSB, size MSB, data, the 128-byte tag, CRC,
        /// 125.
        /// </summary>
        public virtual byte[] GetBufferPacote()
        {
            byte[] buffer = new byte[4 + tamDados + tag.Length + 2];
            int i = 0;
            buffer[i++] = 123;
            buffer[i++] = Comando;
            buffer[i++] = (byte)(tamDados & 0xFF);
            buffer[i++] = (byte)(tamDados >> 8);
            Array.Copy(dados, 0, buffer, i, tamDados);
            i += tamDados;
            Array.Copy(tag, 0, buffer, i, tag.Length);
            i += tag.Length;
            buffer[i++] = GetCRC();
            buffer[i] = 125;
            return buffer;
        }

        /// <summary>
        /// XOR of the command, both size bytes and every data byte.
        /// </summary>
        public byte GetCRC()
        {
            byte crc = (byte)(Comando ^ (tamDados & 0xFF) ^ (tamDados >> 8));
            foreach (byte b in dados)
                crc ^= b;
            return crc;
        }
    }
}
