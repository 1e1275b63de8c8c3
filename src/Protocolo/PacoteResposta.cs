/*
 * Assembles a response packet one received byte at a time with a small state machine: a start byte
 * 123, the command, a two-byte little-endian data length, the data bytes, then trailing bytes that
 * end the packet. Once the packet is complete, its data is read through a cached BinaryReader;
 * GetBufferPacote rebuilds the framed bytes with an end byte of 125.
 */
using System;
using System.IO;
namespace NORDARIX.Protocolo
{
    /// <summary>
    /// Pacote específico para tratar pacotes de resposta.
    /// </summary>
    public class PacoteResposta : Pacote
    {
        /// <summary>
        /// Bytes accepted so far; values 0 to 3 select the header fields, and 4 onward cover the
        /// data and trailer.
        /// </summary>
        private ushort  bytesRecebidos;
        /// <summary>
        /// Index into Dados; it keeps counting past TamDados to place the trailing bytes.
        /// </summary>
        private ushort  ponteiroDados;
        private Boolean pacoteRecebido;
        private Byte    crcRecebido;
        /// <summary>
        /// Created lazily and cached, so successive reads share one position.
        /// </summary>
        private BinaryReader dadosReader;
        /// <summary>
        /// Destrutor da classe.
        /// </summary>
        ~PacoteResposta()
        {
            if (dadosReader != null)
                dadosReader.Close();
        }
        /// <summary>
        /// Informa se o pacote de respota foi recebido.
        /// </summary>
        public Boolean PacoteRecebido
        {
            get { return pacoteRecebido; }
        }
        /// <summary>
        /// Trata os dados recebidos e atualiza as propriedades do pacote.
        /// </summary>
        /// <param name="dadoRecebido">Byte recebido da porta serial.</param>
        public void TratarDadoRecebido(byte dadoRecebido, Boolean validaCRC = true)
        {
            // Bytes that arrive after completion are ignored.
            if (pacoteRecebido)
                return;
            
            switch (bytesRecebidos)
            {
                case 0: // Byte de inicio
                    // Anything before the start byte is dropped while the state stays at 0.
                    if (dadoRecebido == 123)
                    {
                        ponteiroDados = 0;
                        bytesRecebidos++;
                    }
                    break;
                case 1: // Comando
                    this.Comando = dadoRecebido;
                    bytesRecebidos++;
                    break;
                case 2: // Total de bytes (LSB)
                    this.TamDados = dadoRecebido;
                    bytesRecebidos++;
                    break;
                case 3: // Total de bytes (MSB)
                    // Little-endian length: an LSB of 0x10 and an MSB of 0x02 give 16 + 512 = 528.
                    this.TamDados += (ushort)(dadoRecebido * 256);
                    bytesRecebidos++;
                    break;
                default:
                    if (ponteiroDados < this.TamDados)
                    {
                        this.Dados[ponteiroDados++] = dadoRecebido;
                        bytesRecebidos++;
                    }
                    else
                    {
                        // With CRC checking, the first byte after the data is passed over and the
                        // next one is taken as the CRC: for TamDados 2, the seventh byte is
                        // skipped and the eighth completes the packet. Without checking, the
                        // seventh byte completes it.
                        if (validaCRC)
                        {
                            if (ponteiroDados > TamDados)
                            {
                                crcRecebido = dadoRecebido;
                                pacoteRecebido = true;

                                if (dadosReader != null)
                                    dadosReader.Close();
                            }
                        }
                        else
                            if (ponteiroDados == TamDados)
                                pacoteRecebido = true;

                        ponteiroDados++;
                        bytesRecebidos++;
                    }
                    break;
            }
        }
        public Boolean ValidarCRC()
        {
            // crcRecebido is set only when the packet was received with validaCRC, so this
            // comparison is meaningful only in that case.
            return (GetCRC() == crcRecebido);
        }
        
        public BinaryReader GetDadosReader()
        {
            if (dadosReader == null)
            {
                dadosReader = new BinaryReader(new MemoryStream(Dados));
            }
            return dadosReader;
        }
        /// <summary>
        /// Obtém um buffer de Bytes para ser enviado.
        /// </summary>
        public override byte[] GetBufferPacote()
        {
            // Start byte, command, two length bytes, data and end byte: TamDados 3 gives an 8-byte
            // buffer with 125 at index 7. No CRC byte is included.
            byte[] buffer = new byte[5 + this.TamDados];
            buffer[0] = 123;
            int i = 1;
            buffer[i++] = Comando;
            buffer[i++] = (byte)(this.TamDados & 0xFF);
            buffer[i++] = (byte)(this.TamDados >> 8);
            foreach (byte b in this.Dados)
                buffer[i++] = b;

            buffer[i] = 125;
            return buffer;
        }
    }
}
