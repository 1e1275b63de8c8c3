/*
 * Base for records decoded from the equipment's memory. It holds the sequence number (NSR) and
 * recording time that every record has. Subclasses rebuild the protected linha field with their
 * own fields and then call the base GetLinhaAFD, which appends the checksum. The two buffer
 * helpers decode packed BCD fields from raw device bytes.
 */
using System;
using System.Text;


namespace NORDARIX.Modelo
{
    abstract class RegistroMRP
    {
        private InitialCrcValue initialCrcValue = InitialCrcValue.NonZero1;
        private Crc16Ccitt calculoCRC;
        /// <summary>
        /// Starts empty and is rebuilt by each subclass before it calls the base GetLinhaAFD.
        /// </summary>
        protected String linha = "";
      
        
        public int NSR
        {
            get;
            set;
        }

        public DateTime DataHoraGravacao
        {
            get;
            set;
        }
        
        public RegistroMRP()
        {
            this.initialCrcValue = InitialCrcValue.NonZero1;
            this.calculoCRC = new Crc16Ccitt(initialCrcValue);
        }
        /// <summary>
        /// Appends the CRC16-CCITT of the line in code page 1252, the AFD file's, as four uppercase
        /// hex digits, e.g. 0x0A3F adds "0A3F". It appends to linha, so linha must be rebuilt
        /// before each call or the checksum gets appended again.
        /// </summary>
        public virtual String GetLinhaAFD()
        {
            byte[] buffer;
            buffer = Encoding.GetEncoding(1252).GetBytes(this.linha);
            ushort novoCrc = calculoCRC.ComputeChecksum(buffer);
            this.linha += novoCrc.ToString("X4");
            return this.linha;
        }
        /// <summary>
        /// Reads four bytes as little-endian packed BCD: each byte becomes two hex digits and is
        /// prepended, then the text is parsed as decimal. For example, 0x45 0x23 0x01 0x00 gives
        /// "00012345", which is 12345. A nibble above 9 yields a letter, and Convert.ToInt32 then
        /// throws FormatException.
        /// </summary>
        public void SetNSRfromBuffer(byte[] buffer, int offset)
        {
           
            String strData = String.Format("{0:x2}", buffer[offset++]);
            strData = String.Format("{0:x2}", buffer[offset++]) + strData;
            strData = String.Format("{0:x2}", buffer[offset++]) + strData;
            strData = String.Format("{0:x2}", buffer[offset++]) + strData;
            this.NSR = Convert.ToInt32(strData);
        }

        /// <summary>
        /// Reads five BCD bytes in the order day, month, two-digit year (2000 is added), hour and
        /// minute; seconds are always 0. For example, the byte 0x25 gives 2*10+5 = 25. An
        /// impossible date makes the DateTime constructor throw.
        /// </summary>
        public static DateTime GetDataHorafromBuffer(byte[] buffer, int offset)
        {
          
            int dia = (buffer[offset] & 0x0F) + ((buffer[offset++] & 0xf0) >> 4) * 10;
            int mes = (buffer[offset] & 0x0F) + ((buffer[offset++] & 0xf0) >> 4) * 10;
            int ano = (buffer[offset] & 0x0F) + ((buffer[offset++] & 0xf0) >> 4) * 10 + 2000;

            int hora = (buffer[offset] & 0x0F) + ((buffer[offset++] & 0xf0) >> 4) * 10;
            int min = (buffer[offset] & 0x0F) + ((buffer[offset++] & 0xf0) >> 4) * 10;
            return new DateTime(ano, mes, dia, hora, min, 0);
        }
    }
}
