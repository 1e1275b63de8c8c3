/*
 * Reads and writes a binary fingerprint file. It has a 10-byte header of five 16-bit counts, then
 * per-employee records: a 6-byte BCD PIS, a 1-byte fingerprint count, and that many 500-byte
 * blocks. Writing runs CriarArquivo, the count properties, GravarCabecalho, GravarRegistro per
 * employee, then FecharArquivo. Reading runs AbrirArquivoLeitura, LerCabecalho, then LerRegistro
 * or LerRegistroResp until fimArquivo is true. Both paths share the writer, the reader and the
 * counters, which each open resets.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

using NORDARIX.Exceptions;

namespace NORDARIX.GB
{
    internal class Biometria
    {
        /// <summary>
        /// Five Int16 fields of 2 bytes each, as read by LerCabecalho and written by
        /// GravarCabecalho.
        /// </summary>
        private const int TAM_CABECALHO = 10;
        public const int TAM_DIGITAL = 498;
        /// <summary>
        /// 498 + 2 = 500 bytes, the same value as TAMANHO_REGISTRO_DIGITAL.
        /// </summary>
        public const int TAM_REGISTRO_BIO = (TAM_DIGITAL + 2);  //Tamanho da digital + Status Secao(1Byte) + Leitor(1 Byte)
        public const int QTD_MAX_DIGITAIS = 5;

        /// <summary>
        /// Set only by CriarArquivo; ApagarArquivo deletes this path.
        /// </summary>
        private string nomeDoArquivoAberto = "";

        /// <summary>
        /// Created by CriarArquivo and released by FecharArquivo; null while no file is open for
        /// writing.
        /// </summary>
        private BinaryWriter sw;
        /// <summary>
        /// Created by AbrirArquivoLeitura and released by FecharArquivo; null while no file is open
        /// for reading.
        /// </summary>
        private BinaryReader sr;

        private UInt16 qtdResponsaveis;
        private UInt16 qtdDigitais;
        private UInt16 qtdFuncionarios;
        private UInt16 qtdDigitaisPorFuncionario;
        private UInt16 tamanhoTemplate;

        /// <summary>
        /// Counts the records LerRegistro has consumed, for comparison with qtdFuncionarios.
        /// </summary>
        private Int16 qtdFuncionariosLidos;

        private String caminhoArquivo;

        /// <summary>
        /// These counts must be set after CriarArquivo, which zeroes them, and before
        /// GravarCabecalho writes them.
        /// </summary>
        public UInt16 QtdResponsaveis
        {
            get { return qtdResponsaveis; }
            set { qtdResponsaveis = value; }
        }

        public UInt16 QtdDigitais
        {
            get { return qtdDigitais; }
            set { qtdDigitais = value; }
        }

        public UInt16 QtdFuncionarios
        {
            get { return qtdFuncionarios; }
            set { qtdFuncionarios = value; }
        }

        public UInt16 QtdDigitaisPorFuncionario
        {
            get { return qtdDigitaisPorFuncionario; }
            set { qtdDigitaisPorFuncionario = value; }
        }

        public UInt16 TamanhoTemplate
        {
            get { return tamanhoTemplate; }
            set { tamanhoTemplate = value; }
        }

        #region Convert String Hex PIS number in bytes

        /// <summary>
        /// Converts a standard string (hex characters) to its equivalent BCD byte array.
        /// The conversion also depends on the expected endianness on little or big
        /// indiancs. In little endianess the array needs to be reversed in order to respect
        /// the digits order.
        /// </summary>
        /// <param name="isLittleEndian">Byte ordering format</param>
        /// <param name="bcdString">Input string (hex) to be processed</param>
        /// <returns>Bytes array after conversion</returns>
        /// <remarks>
        /// Exemplo: O numero 0x1234 em caracters ascii eh igual a 0x31 0x32 0x33 0x34
        /// O resultado da conversao de 0x31 e 0x32 sera igual a 0x12
        /// O resultado da conversao de 0x33 e 0x34 sera igual a 0x34
        /// </remarks>
        public static byte[] ConvertToBinaryCodedDecimal(bool isLittleEndian, string bcdString)
        {
            byte[] bcdBuffer = null;
            bool sucesso = true;
            // On null or empty input the && below skips Regex.IsMatch, and the ArgumentException
            // message shows an empty value.
            sucesso &= (false == string.IsNullOrEmpty(bcdString));
            // Requires an even number of decimal digits; "123" or "12AB" throws ArgumentException.
            sucesso = sucesso && Regex.IsMatch(bcdString, "^([0-9]{2})+$");
            if (sucesso)
            {
                char[] bcdBytes = bcdString.ToCharArray();
                int bcdSize = bcdBytes.Length / 2;
                bcdBuffer = new byte[bcdSize];
                //Conta para converter 2 numeros em um byte
                if (isLittleEndian)
                {
                   for (int i = 0; i < bcdSize; i++)
                   {
                      // Reads digit pairs from the end: for "1234", i=0 takes chars 2 and 3,
                      // giving 0x34, and i=1 takes chars 0 and 1, giving 0x12, so the result is
                      // {0x34, 0x12}.
                      byte upperNibble = byte.Parse(bcdBytes[2 * (bcdSize - 1) - 2 * i].ToString());
                      byte lowerNibble = byte.Parse(bcdBytes[2 * (bcdSize - 1) - 2 * i + 1].ToString());
                      bcdBuffer[i] = (byte)((upperNibble << 4) | lowerNibble);
                   }
                }
                else
                {
                   for (int i = 0; i < bcdSize; i++)
                   {
                      // For "1234", i=0 gives 0x12 and i=1 gives 0x34, so the result is {0x12,
                      // 0x34}.
                      byte upperNibble = byte.Parse(bcdBytes[2 * i].ToString());
                      byte lowerNibble = byte.Parse(bcdBytes[2 * i + 1].ToString());
                      bcdBuffer[i] = (byte)((upperNibble << 4) | lowerNibble);
                   }
                }
            }
            else
            {
               throw new ArgumentException(String.Format("Input string ({0}) was invalid.", bcdString));
            }

            return bcdBuffer;
        }

        #endregion

        public void LerCabecalho()
        {
            qtdResponsaveis = 0;
            qtdDigitais = 0;
            qtdFuncionarios = 0;
            qtdDigitaisPorFuncionario = 0;
            tamanhoTemplate = 0;
            qtdFuncionariosLidos = 0;

            // A file shorter than the header leaves every count at 0, so the next LerRegistro
            // reports end at once (0 >= 0).
            if( sr.BaseStream.Length < TAM_CABECALHO ) return;

            // BinaryReader reads little-endian; casting Int16 to UInt16 keeps the bit pattern, so
            // 0xFFFF reads as 65535.
            qtdResponsaveis = (UInt16)sr.ReadInt16();

            qtdDigitais = (UInt16)sr.ReadInt16();

            qtdFuncionarios = (UInt16)sr.ReadInt16();

            qtdDigitaisPorFuncionario = (UInt16)sr.ReadInt16();

            tamanhoTemplate = (UInt16)sr.ReadInt16();
        }

        public void LerRegistro(RegistroFuncionarioBio regFuncBio, out bool fimArquivo)
        {
            // Ends before reading anything once the header's employee count is reached.
            fimArquivo = qtdFuncionariosLidos >= qtdFuncionarios;
            if (fimArquivo) return;

            Int16 qtdDigitaisNoRegistro = 0;

            // BCD bytes printed as hex give the decimal digits: 01 23 45 67 89 01 becomes
            // "01-23-45-67-89-01", then "012345678901".
            regFuncBio.Pis = Regex.Replace(BitConverter.ToString(sr.ReadBytes(6)), "-", "").ToUpper(); 

            // Count byte 0 to 255; each fingerprint is then read as one 500-byte block, and
            // ReadBytes returns fewer bytes at end of stream.
            qtdDigitaisNoRegistro = Convert.ToInt16(sr.ReadByte());

            qtdFuncionariosLidos++;

            regFuncBio.ApagarDigitais();

            for (int i = 0; i < qtdDigitaisNoRegistro; i++)
            {
                regFuncBio.AddDigital(sr.ReadBytes(TAM_REGISTRO_BIO));
            }

            // Also ends when the stream runs out before the header count.
            fimArquivo = qtdFuncionariosLidos >= qtdFuncionarios || sr.BaseStream.Position >= sr.BaseStream.Length;
        }

        /// <summary>
        /// Le um registro considerando somente um template por responsavel
        /// </summary>
        /// <param name="regFuncBio"></param>
        /// <param name="fimArquivo"></param>
        public void LerRegistroResp(RegistroFuncionarioBio regFuncBio, out bool fimArquivo)
        {
            try
            {
                // Ignores the header counts and stops only at end of stream. It skips the count
                // byte and reads one 500-byte block, so each record must hold exactly one
                // fingerprint.
                fimArquivo = (sr.BaseStream.Position >= sr.BaseStream.Length);
                if (fimArquivo) return;

                regFuncBio.ApagarDigitais();

                regFuncBio.Pis = Regex.Replace(BitConverter.ToString(sr.ReadBytes(6)), "-", "").ToUpper();
                sr.ReadByte();
                regFuncBio.AddDigital(sr.ReadBytes(TAM_REGISTRO_BIO));
                fimArquivo = (sr.BaseStream.Position >= sr.BaseStream.Length);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public void GravarCabecalho()
        {
            // Each UInt16 is written as 2 little-endian bytes, 10 in all, matching LerCabecalho's
            // layout.
            sw.Write(qtdResponsaveis);

            sw.Write(qtdDigitais);

            sw.Write(qtdFuncionarios);

            sw.Write(qtdDigitaisPorFuncionario);

            sw.Write(tamanhoTemplate);
        }

        public bool GravarRegistro(RegistroFuncionarioBio regFuncBio)
        {
            try
            {
                // Fingerprints start after the 6 PIS bytes and the count byte.
                int pos = 7;

                // The buffer assumes every fingerprint is 500 bytes; a longer one makes Array.Copy
                // throw, and the method returns false.
                byte[] reg = new byte[7 + (regFuncBio.getDigitais().Count * TAM_REGISTRO_BIO)];

                // The PIS is padded to 12 digits and packed big-endian: "12345678901" becomes
                // "012345678901", then 01 23 45 67 89 01. Non-digit input throws, is logged, and
                // returns false.
                Array.Copy(ConvertToBinaryCodedDecimal(false, regFuncBio.Pis.PadLeft(12, '0')), 0, reg, 0, 6);

                // More than 255 fingerprints makes Convert.ToByte throw OverflowException, so the
                // method returns false.
                reg[6] = Convert.ToByte(regFuncBio.getDigitais().Count);

                for (int i = 0; i < regFuncBio.getDigitais().Count; i++)
                {
                    Array.Copy(regFuncBio.getDigitais()[i], 0, reg, pos, regFuncBio.getDigitais()[i].Length);
                    pos += regFuncBio.getDigitais()[i].Length;
                }

                // The whole record goes out in one write, so a failure earlier leaves nothing
                // partial in the file.
                sw.Write(reg);

                return true;
            }
            catch ( Exception ex )
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Erro ao gravar digital no arquivo", ex);
                return false;
            }
        }

        public void CriarArquivo(string pastaDestino, string nomeArquivo )
        {
            caminhoArquivo = pastaDestino;
            // An empty folder falls back to the directory of the running assembly; a folder that
            // doesn't exist is logged and throws.
            if (string.IsNullOrEmpty(caminhoArquivo))
            {
                caminhoArquivo = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            else if (!Directory.Exists(caminhoArquivo))
            {
                PastaArquivoBiometriaInvalidaException ex = new PastaArquivoBiometriaInvalidaException();
                Comunicador.Instance.LogEventos.AdicionarExcecao("Falha ao criar arquivo em: " + pastaDestino, ex);
                throw ex;
            }

            if (string.IsNullOrEmpty(nomeArquivo))
            {
                // The default name is the device serial number plus ".bcm".
                nomeArquivo = string.Format("{0}.bcm", Comunicador.Instance.Parametros.NumeroSerie);
            }

            // Adds a backslash separator unless the folder already ends with one.
            nomeArquivo = caminhoArquivo + (caminhoArquivo.EndsWith(@"\") ? "" : @"\") + nomeArquivo;

            // An existing file is truncated to zero length; otherwise CreateNew makes it.
            if ( File.Exists(nomeArquivo) )
            {
               sw = new BinaryWriter(File.Open(nomeArquivo, FileMode.Truncate), Encoding.GetEncoding(1252));
            }
            else 
            {
                sw = new BinaryWriter(File.Open(nomeArquivo, FileMode.CreateNew), Encoding.GetEncoding(1252));
            }

            nomeDoArquivoAberto = nomeArquivo;

            // The counts restart at zero, so the caller must set them before GravarCabecalho.
            qtdResponsaveis = 0;
            qtdDigitais = 0;
            qtdFuncionarios = 0;
            qtdDigitaisPorFuncionario = 0;
            tamanhoTemplate = 0;


            qtdFuncionariosLidos = 0;
        }

        /// <summary>
        /// Apenas para os casos de restore.
        /// </summary>
        public void ApagarArquivo ()
        {
            // Deletes the path from CriarArquivo. Call FecharArquivo first, since the writer holds
            // the file open.
            if (File.Exists(nomeDoArquivoAberto))
            {
                File.Delete(nomeDoArquivoAberto);
            }
        }

        public void AbrirArquivoLeitura(string pastaDestino, string nomeArquivo)
        {
            // Resolves folder and name the same way as CriarArquivo.
            caminhoArquivo = pastaDestino;
            if (string.IsNullOrEmpty(caminhoArquivo))
            {
                caminhoArquivo = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
            else if (!Directory.Exists(caminhoArquivo))
            {
                PastaArquivoBiometriaInvalidaException ex = new PastaArquivoBiometriaInvalidaException();
                Comunicador.Instance.LogEventos.AdicionarExcecao("Falha ao ler arquivo em: " + pastaDestino, ex);
                throw ex;
            }

            if (string.IsNullOrEmpty(nomeArquivo))
            {
                nomeArquivo = string.Format("{0}.bcm", Comunicador.Instance.Parametros.NumeroSerie);
            }

            nomeArquivo = caminhoArquivo + (caminhoArquivo.EndsWith(@"\") ? "" : @"\") + nomeArquivo;

            if (File.Exists(nomeArquivo))
            {
               // Opened read-only; the 1252 encoding affects only string reads, which this class
               // doesn't do.
               sr = new BinaryReader(File.Open(nomeArquivo, FileMode.Open, FileAccess.Read), Encoding.GetEncoding(1252));
            }
            else
            {
                // A missing file throws the same exception type as a bad folder, with a different
                // log message.
                PastaArquivoBiometriaInvalidaException ex = new PastaArquivoBiometriaInvalidaException();
                Comunicador.Instance.LogEventos.AdicionarExcecao("Arquivo não localizado em : " + nomeArquivo, ex);
                throw ex;
            }

            // The counts stay zero until LerCabecalho fills them.
            qtdResponsaveis = 0;
            qtdDigitais = 0;
            qtdFuncionarios = 0;
            qtdDigitaisPorFuncionario = 0;
            tamanhoTemplate = 0;

            qtdFuncionariosLidos = 0;
        }

        public void FecharArquivo()
        {
            try
            {
                // Flush pushes buffered bytes to disk before Close; nulling the fields makes
                // repeat calls do nothing.
                if (sw != null)
                {
                    sw.Flush();
                    sw.Close();
                    sw = null;
                }

                if (sr != null)
                {
                    sr.Close();
                    sr = null;
                }
            }
            catch
            {                
            }
        }
    }
}
