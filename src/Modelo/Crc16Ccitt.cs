using System;

namespace NORDARIX.Modelo
{
   /// <summary>
   /// Classe que fornece a função de assinatura. O algoritmo de assinatura usado é o CRC-16-CCITT descrito no padrão ISO/IEC 13239.
   /// </summary>
    public class Crc16Ccitt
    {
        public ushort[] table = new ushort[256];

        /// <summary>
        /// 4129 is 0x1021, the CRC-16-CCITT polynomial named in the class comment.
        /// </summary>
        const ushort poly = 4129;
        ushort initialValue = 0;

        public Crc16Ccitt(InitialCrcValue initialValue)
        {
            this.initialValue = (ushort)initialValue;
            ushort temp, a;
            // Entry i is the CRC of byte i shifted in most significant bit first from a zero
            // register. This lets ComputeChecksum handle a whole byte with one lookup.
            for (int i = 0; i < table.Length; i++)
            {
                temp = 0;
                a = (ushort)(i << 8);
                for (int j = 0; j < 8; ++j)
                {
                    if (((temp ^ a) & 0x8000) != 0)
                        temp = (ushort)((temp << 1) ^ poly);
                    else
                        temp <<= 1;
                    a <<= 1;
                }
                table[i] = temp;
            }
        }

      /// <summary>
      /// Pega o checksum do array de bytes passado.
      /// </summary>
      /// <param name="bytes">Array de bytes</param>
      /// <returns></returns>
        public ushort ComputeChecksum(byte[] bytes)
        {
            ushort crc = this.initialValue;
            for (int i = 0; i < bytes.Length; ++i)
            {
                // The top byte of the register xored with the input byte picks the table entry.
                // The ushort cast drops bits shifted past 16. Empty input returns the initial
                // value.
                crc = (ushort)((crc << 8) ^ table[((crc >> 8) ^ (0xff & bytes[i]))]);
            }
            return crc;
        }

      /// <summary>
      /// Pega o checksum do array de bytes passado.
      /// </summary>
      /// <param name="bytes">Arry de bytes</param>
      /// <returns>Array de bytes do checksum</returns>
        public byte[] ComputeChecksumBytes(byte[] bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            // BitConverter uses the host byte order. On a little-endian host, 0x1234 becomes
            // {0x34, 0x12}.
            return BitConverter.GetBytes(crc);
        }



    }

}
