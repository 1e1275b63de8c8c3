/*
 * Builds the command packets sent to the clock. Each GetPacote method creates a Protocolo.Pacote,
 * sets Comando and TamDados, and fills Dados at fixed offsets. Numbers are written as packed BCD
 * through ConvertToBinaryCodedDecimal, and text as code page 1252 bytes. GetTagPacote then signs a
 * built packet into its Tag through Comunicador.Instance.Seguranca, keeping the last signed bytes
 * in two static fields so an identical packet reuses the previous signature. Login packets are the
 * exception: GetPacoteLogin creates the key pair and signs the password itself, and GetTagPacote
 * leaves them untouched.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Agreement;
using Org.BouncyCastle.Crypto.Digests;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.X509;
using NORDARIX.Exceptions;
using NORDARIX.Modelo;
using System.Text.RegularExpressions;
using NORDARIX.GB;

namespace NORDARIX.Protocolo
{
    /// <summary>
    /// Factory para converter os pacotes de acordo com o protocolo, para ser enviados via socket ou rede
    /// </summary>
    internal static class FactoryPacotes
    {
        /// <summary>
        /// Scratch buffer holding the bytes GetTagPacote signs: the command, two length bytes, then
        /// the data. It is shared by every caller of this static class.
        /// </summary>
        private static byte[] valueToCript;
        /// <summary>
        /// Copy of the last bytes actually signed, compared against valueToCript to decide whether
        /// the previous signature can be reused.
        /// </summary>
        private static byte[] valueToCriptOld;

        /// <summary>
        /// Converte uma string em BCD zurdo ou não.
        /// </summary>
        /// <param name="bcdString"></param>
        /// <returns></returns>
        public static byte[] ConvertToBinaryCodedDecimal(bool isLittleEndian, string bcdString)
        {

           bool sucesso = true;

           // The null-or-empty test runs first, and && short-circuits, so Regex.IsMatch never
           // receives a null.
           sucesso = sucesso && !String.IsNullOrEmpty(bcdString);
           // Only a non-empty run of digit pairs passes: "1234" is accepted, while "123" or "12a4"
           // fall through to the ArgumentException.
           sucesso = sucesso && Regex.IsMatch(bcdString, "^([0-9]{2})+$");

           if (sucesso)
           {
              char[] chars = bcdString.ToCharArray();
              int size = chars.Length / 2;

              byte[] res = new byte[size];

              if (isLittleEndian)
              {
                 for (int i = 0; i < size; i++)
                 {
                    // Little-endian reads the pairs from the end. For "1234", size is 2: i = 0
                    // reads chars 2 and 3, giving 0x34, and i = 1 reads chars 0 and 1, giving
                    // 0x12, so the result is {0x34, 0x12}.
                    byte val1 = byte.Parse(chars[(2 * (size - 1)) - (2 * i)].ToString());
                    byte val2 = byte.Parse(chars[(2 * (size - 1)) - (2 * i) + 1].ToString());

                    res[i] = (byte)((val1 << 4) | val2);
                 }
              }
              else
              {
                 for (int i = 0; i < size; i++)
                 {
                    byte val1 = byte.Parse(chars[2 * i].ToString());
                    byte val2 = byte.Parse(chars[(2 * i) + 1].ToString());

                    // The first digit goes in the high nibble and the second in the low one, so
                    // "1234" big-endian gives {0x12, 0x34}.
                    res[i] = (byte)((val1 << 4) | val2);
                 }
              }

              return res;
           }
           else
           {
              throw new ArgumentException(String.Format("Input string ({0}) was invalid.", bcdString));
           }

        }

        /// <summary>
        /// Converte uma string hexadecimal para array de bytes.
        /// </summary>
        /// <param name="hex"></param>
        /// <returns></returns>
        public static byte[] StringToByteArray(String hex)
        {
            // Parses each pair starting at an even index as a hex byte, so "0A1F" gives {0x0A,
            // 0x1F}. An odd length makes the last Substring run past the end and throw, and a
            // non-hex character throws FormatException.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        public static Protocolo.Pacote GetPacoteLogin(string senha, string cpf)
        {
            byte[] assinatura = new byte[128];

            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = (byte)emConstantes.LOGIN;
            pacote.TamDados = 137;
            // The CPF is left-padded to 12 digits and packed into 6 BCD bytes at offsets 0-5. For
            // example, "12345678901" becomes 01 23 45 67 89 01.
            Array.Copy(ConvertToBinaryCodedDecimal(false ,cpf.PadLeft(12, '0')), 0, pacote.Dados, 0, 6);

            // Gerar chave publica para a comunicação
            Comunicador.Instance.Seguranca.CriarParChave();

            // CriarParChave must run first, so that ChavePublica holds the new key when it is
            // copied in from offset 6.
            Array.Copy(Comunicador.Instance.Seguranca.ChavePublica, 0, pacote.Dados, 6, Comunicador.Instance.Seguranca.ChavePublica.Length);

            // The password is left-padded with '0' to at least 8 ASCII characters and is never
            // placed in Dados; only its signature travels, copied into Tag.
            byte[] dado = Encoding.ASCII.GetBytes(senha.PadLeft(8, '0'));

            Comunicador.Instance.Seguranca.PegarAssinaturaPacote(dado, ref assinatura);

            Array.Copy(assinatura, 0, pacote.Tag, 0, assinatura.Length);

            return pacote;
        }

        /// <summary>
        /// Commands with no payload, such as this logout and the employer read below, only set
        /// Comando and a zero TamDados.
        /// </summary>
        public static Protocolo.Pacote GetPacoteLogout()
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 2;
            pacote.TamDados = 0;
            
            return pacote;
        }

        public static Protocolo.Pacote GetPacoteLerEmpregador()
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 5;
            pacote.TamDados = 0;

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteGravarEmpregador(Empregador emp)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 4;
            pacote.TamDados = ProtocoloDefs.SIZE_OF_TEMPREGADOR;
            // Layout: byte 0 is the type, 1-7 the CPF/CNPJ as 14 BCD digits, 8-13 the CEI as 12
            // BCD digits, 14-163 the company name in 150 bytes, and 164-263 the service location
            // in 100 bytes.
            pacote.Dados[0] = (byte)Convert.ToInt16(emp.TipoIdentificador);
            Array.Copy(ConvertToBinaryCodedDecimal(false, emp.CpfCnpj.PadLeft(14, '0')), 0, pacote.Dados, 1, 7);
            Array.Copy(ConvertToBinaryCodedDecimal(false, emp.Cei.PadLeft(12, '0')), 0, pacote.Dados, 8, 6);
            // Array.Copy takes only the first 150 encoded bytes, so a longer name is cut at 150
            // bytes and does not run into the next field.
            Array.Copy(Encoding.GetEncoding(1252).GetBytes(emp.RazaoSocial.PadRight(150, ' ')), 0, pacote.Dados, 14, 150);
            Array.Copy(Encoding.GetEncoding(1252).GetBytes(emp.LocalPrestacao.PadRight(100, ' ')), 0, pacote.Dados, 164, 100);
            
            return pacote;
        }

        public static Protocolo.Pacote GetPacoteIncFuncionario(Funcionario func)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 7;
            pacote.TamDados = ProtocoloDefs.SIZE_OF_TFUNCIONARIO;

            // "0" padded to 20 digits packs into 10 zero bytes, which fill offsets 12-21.
            String valorSemUso = "0";

            // This employee layout is shared with the USB and update packets: PIS at 0-5, badge at
            // 6-11, biometric flag at 22 and name at 23-74. Each number is written as 12 BCD
            // digits.
            Array.Copy(ConvertToBinaryCodedDecimal(false, func.Pis.PadLeft(12, '0')), 0, pacote.Dados, 0, 6);
            Array.Copy(ConvertToBinaryCodedDecimal(false, func.Cracha.PadLeft(12, '0')), 0, pacote.Dados, 6, 6);
            Array.Copy(ConvertToBinaryCodedDecimal(false, valorSemUso.PadLeft(20, '0')), 0, pacote.Dados, 12, 10);
            pacote.Dados[22] = (byte)(func.UtilizaLeitorBio ? 1 : 0);
            // Names shorter than 52 are filled with the character '0', not spaces, before
            // encoding.
            Array.Copy(Encoding.GetEncoding(1252).GetBytes(func.Nome.PadRight(52, '0')), 0, pacote.Dados, 23, 52);

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteUSBFuncionario(Funcionario func)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            // Same payload as the inclusion packet; only the command number differs: 32 here, 7
            // for inclusion and 8 for update.
            pacote.Comando = 32;
            pacote.TamDados = ProtocoloDefs.SIZE_OF_TFUNCIONARIO;

            String valorSemUso = "0";

            Array.Copy(ConvertToBinaryCodedDecimal(false, func.Pis.PadLeft(12, '0')), 0, pacote.Dados, 0, 6);
            Array.Copy(ConvertToBinaryCodedDecimal(false, func.Cracha.PadLeft(12, '0')), 0, pacote.Dados, 6, 6);
            Array.Copy(ConvertToBinaryCodedDecimal(false, valorSemUso.PadLeft(20, '0')), 0, pacote.Dados, 12, 10);
            pacote.Dados[22] = (byte)(func.UtilizaLeitorBio ? 1 : 0);
            Array.Copy(Encoding.GetEncoding(1252).GetBytes(func.Nome.PadRight(52, '0')), 0, pacote.Dados, 23, 52);

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteAltFuncionario(Funcionario func)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 8;
            pacote.TamDados = ProtocoloDefs.SIZE_OF_TFUNCIONARIO;

            String valorSemUso = "0";

            Array.Copy(ConvertToBinaryCodedDecimal(false, func.Pis.PadLeft(12, '0')), 0, pacote.Dados, 0, 6);
            Array.Copy(ConvertToBinaryCodedDecimal(false, func.Cracha.PadLeft(12, '0')), 0, pacote.Dados, 6, 6);
            Array.Copy(ConvertToBinaryCodedDecimal(false, valorSemUso.PadLeft(20, '0')), 0, pacote.Dados, 12, 10);
            pacote.Dados[22] = (byte)(func.UtilizaLeitorBio ? 1 : 0);
            Array.Copy(Encoding.GetEncoding(1252).GetBytes(func.Nome.PadRight(52, '0')), 0, pacote.Dados, 23, 52);

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteExcFuncionario(string pis)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 6;
            pacote.TamDados = 6;

            // Deletion needs only the PIS, so TamDados is its 6 BCD bytes.
            Array.Copy(ConvertToBinaryCodedDecimal(false, pis.PadLeft(12, '0')), 0, pacote.Dados, 0, 6);

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteGravarDataHora(DateTime dataHora)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 3;
            pacote.TamDados = 7;
            // DayOfWeek numbers Sunday as 0 through Saturday as 6, padded to two digits before
            // packing.
            String diaDaSemana = Convert.ToString((int)dataHora.DayOfWeek).PadLeft(2, '0');
            // Each field is one two-digit BCD byte, taken from element 0 of the packed result. For
            // example, second 9 becomes "09" and then the byte 0x09.
            pacote.Dados[0] = ConvertToBinaryCodedDecimal(false, dataHora.Second.ToString().PadLeft(2, '0'))[0];
            pacote.Dados[1] = ConvertToBinaryCodedDecimal(false, dataHora.Minute.ToString().PadLeft(2, '0'))[0];
            pacote.Dados[2] = ConvertToBinaryCodedDecimal(false, dataHora.Hour.ToString().PadLeft(2, '0'))[0];
            pacote.Dados[3] = ConvertToBinaryCodedDecimal(false, dataHora.Day.ToString().PadLeft(2, '0'))[0];
            pacote.Dados[4] = ConvertToBinaryCodedDecimal(false, diaDaSemana)[0];
            pacote.Dados[5] = ConvertToBinaryCodedDecimal(false, dataHora.Month.ToString().PadLeft(2, '0'))[0];
            // The four-digit year packs into two bytes, and index 1 keeps only its last two
            // digits, so the century is not sent.
            pacote.Dados[6] = ConvertToBinaryCodedDecimal(false, dataHora.Year.ToString().PadLeft(4, '0'))[1];

            return pacote;
        }

        /// <summary>
        /// Positioning and record reads both carry a single byte: the caller's tipoLeitura,
        /// unchanged.
        /// </summary>
        public static Protocolo.Pacote GetPacotePosicionaMRPLeitura(byte tipoLeitura)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 9;
            pacote.TamDados = 1;
            pacote.Dados[0] = tipoLeitura;

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteLerRegistroMRP(byte tipoLeitura)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 16;
            pacote.TamDados = 1;
            pacote.Dados[0] = tipoLeitura;
            return pacote;
        }

        public static Pacote GetPacoteLerPaginaMRP(int paginaMRP)
        {
            Pacote pacote = new Pacote();
            pacote.Comando = 49;
            pacote.TamDados = 6;
            // The page number goes out as six uppercase hex ASCII characters, so 300 becomes
            // "00012C". A value above 0xFFFFFF, or a negative one, yields more characters, and
            // only the first six are sent.
            string curValue = String.Format("{0:X6}", paginaMRP);
            Array.Copy(Encoding.GetEncoding(1252).GetBytes(curValue), 0, pacote.Dados, 0, 6);
            return pacote;
        }

        public static Protocolo.Pacote GetPacoteLerBufferMT(short pagina, short posByte, short qtdBytes)
        {
            try
            {
                Protocolo.Pacote pacote = new Protocolo.Pacote();

                pacote.Comando = 17;
                pacote.TamDados = 6;

                // BitConverter uses the machine's byte order, which is low byte first on
                // little-endian hardware, so page 1 is sent as 01 00.
                Array.Copy(BitConverter.GetBytes(pagina), 0, pacote.Dados, 0, 2);
                Array.Copy(BitConverter.GetBytes(posByte), 0, pacote.Dados, 2, 2);
                Array.Copy(BitConverter.GetBytes(qtdBytes), 0, pacote.Dados, 4, 2);

                return pacote;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        internal static void GetTagPacote(Protocolo.Pacote pct)
        {
            
            try
            {
               // Login packets already carry the password signature from GetPacoteLogin, so they
               // are returned untouched.
               if(pct.Comando == (byte)emConstantes.LOGIN)
               {
                  return;
               }

               byte[] assinatura = new byte[128];
               // Resizing also creates the buffer on first use, while valueToCript is still null.
               Array.Resize(ref valueToCript, 3 + pct.TamDados);

               valueToCript[0] = pct.Comando;
               // Length goes high byte first. On a little-endian machine GetBytes puts the low
               // byte at index 0, so 137 (0x0089) is written as 00 then 89.
               valueToCript[1] = BitConverter.GetBytes(pct.TamDados)[1];
               valueToCript[2] = BitConverter.GetBytes(pct.TamDados)[0];

               if (valueToCriptOld == null)
               {
                  valueToCriptOld = new byte[0];
               }

               if (pct.Dados.Length > 0)
               {
                  Array.Copy(pct.Dados, 0, valueToCript, 3, pct.TamDados);
               }


               // Bytes identical to the last signed packet reuse GetLastAssinatura instead of
               // being signed again, so resending the same packet keeps the same Tag.
               if (valueToCriptOld.Length == valueToCript.Length && valueToCript.SequenceEqual(valueToCriptOld))
               {
                  Array.Copy(Comunicador.Instance.Seguranca.GetLastAssinatura, 0, assinatura, 0, Comunicador.Instance.Seguranca.GetLastAssinatura.Length);
               }
               else
               {
                  Comunicador.Instance.Seguranca.PegarAssinaturaPacote(valueToCript, ref assinatura);

                  // The signed bytes are copied rather than referenced, so the next call's writes
                  // into valueToCript do not alter the cache.
                  Array.Resize(ref valueToCriptOld, 3 + pct.TamDados);

                  Array.Copy(valueToCript, 0, valueToCriptOld, 0, valueToCript.Length);

               }
               
               Array.Copy(assinatura, 0, pct.Tag, 0, assinatura.Length);
            }
            catch(Exception e)
            {
               Comunicador.Instance.LogEventos.AdicionarExcecao("Erro ao assinar pacote", e);
               throw e;
            }
        }

        public static Protocolo.Pacote GetPacoteBufferVazio(short posByte, short qtdBytes)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 17;
            // The cast to ushort takes the length from qtdBytes, and every data byte up to that
            // length is set to 0xFF.
            pacote.TamDados = (ushort)qtdBytes;
            for (int i = 0; i < pacote.TamDados; i++)
            {
                pacote.Dados[i] = 0xff;
            }

            return pacote;
        }

        public static Protocolo.PacoteResposta GetPacoteBufferVazioPctResposta(short posByte, short qtdBytes)
        {
            Protocolo.PacoteResposta pacote = new Protocolo.PacoteResposta();
            pacote.Comando = 17;
            pacote.TamDados = (ushort)qtdBytes;
            for (int i = 0; i < pacote.TamDados; i++)
            {
                pacote.Dados[i] = 0xff;
            }

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteGravarConfigGerais(ConfigGerais config)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 18;
            pacote.TamDados = 4;
            // These strings are not padded, so each must hold at least 4 digits in pairs; for
            // example, "1510" gives 15 10. Fewer than 2 packed bytes make Array.Copy throw.
            Array.Copy(ConvertToBinaryCodedDecimal(false, config.HorarioVeraoInicio), 0, pacote.Dados, 0, 2);
            Array.Copy(ConvertToBinaryCodedDecimal(false, config.HorarioVeraoFim), 0, pacote.Dados, 2, 2);

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteGravarNumeroSerie(string numeroSerie)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 20;
            pacote.TamDados = 9;

            // Padding to 18 digits gives 9 BCD bytes, so a 17-digit serial gains one leading zero.
            Array.Copy(ConvertToBinaryCodedDecimal(false, numeroSerie.PadLeft(18, '0')), 0, pacote.Dados, 0, 9);
            
            return pacote;
        }

        public static Protocolo.Pacote GetPacoteGravarConfigLeitores(Modelo.ConfigLeitores config)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 19;
            pacote.TamDados = 15;

            // Bytes 0-2 are the keyboard flag, the proximity reader flag and the badge coding
            // type; the mask follows from offset 3.
            pacote.Dados[0] = (byte)(config.HabilitaTeclado ? 1 : 0);
            pacote.Dados[1] = (byte)(config.FreeScan ? 1 : 0);
            pacote.Dados[2] = config.TipoCodificacaoCracha;
            // The mask is left-padded with '0' to at least 12 characters and then parsed as hex
            // digit pairs by StringToByteArray.
            byte[] mascaraCracha = StringToByteArray(config.MascaraCracha.PadLeft(12, '0'));
            Array.Copy(mascaraCracha, 0, pacote.Dados, 3, 12);
            
            return pacote;
        }

        public static Protocolo.Pacote GetPacoteGravarConfigModelo(Modelo.ConfigModelo config)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = 21;
            pacote.TamDados = 14;

            pacote.Dados[0] = config.LeitorCracha;
            pacote.Dados[1] = config.LeitorBiometrico;
            pacote.Dados[2] = 0;
            // The model name fills offsets 3-10 as 8 code page 1252 bytes, padded with NUL and cut
            // at 8. Bytes 2 and 11-13 are zero.
            Array.Copy(Encoding.GetEncoding(1252).GetBytes(config.NomeModelo.PadRight(8, Convert.ToChar(0x00))), 0, pacote.Dados, 3, 8);
            pacote.Dados[11] = 0;
            pacote.Dados[12] = 0;
            pacote.Dados[13] = 0;

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteLerDigital(ushort idDigital)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = (byte)emConstantes.LER_DIGITAIS;
            pacote.TamDados = 2;

            // The id is written low byte first, so 300 gives 0x2C then 0x01.
            pacote.Dados[0] = (Byte)(idDigital % 256);
            pacote.Dados[1] = (Byte)(idDigital / 256);
            
            return pacote;
        }

        public static Protocolo.Pacote GetPacoteLerChavePublica()
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = (byte)emConstantes.OBTER_CHAVE_PUBLICA;
            pacote.TamDados = 0;

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteGravarRegistroBioFunc(string pis, List<byte[]> digitais)
        {
            int indice;
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = (byte)emConstantes.SET_DIGITAL_FUNC;
            // Length is 7 header bytes plus one fixed-size record per template, so 3 templates
            // take 7 + 3 × TAMANHO_REGISTRO_DIGITAL bytes.
            pacote.TamDados = (UInt16)(7 + digitais.Count * (Int32)emConstantes.TAMANHO_REGISTRO_DIGITAL);

            //inserir o pis na posição
            Array.Copy(ConvertToBinaryCodedDecimal(false, pis.PadLeft(12, '0')), 0, pacote.Dados, 0, 6);
            //informar o número de digitais.
            pacote.Dados[6] = (Byte)digitais.Count;
            
            // Templates start at offset 7, after the 6 PIS bytes and the count byte at offset 6.
            // The Byte cast of the count keeps only its low 8 bits.
            indice = 7;

            foreach (byte[] digital in digitais)
            {
                // Templates are copied back to back using each array's own length. Each must
                // therefore be exactly TAMANHO_REGISTRO_DIGITAL long for TamDados to match.
                Array.Copy(digital, 0, pacote.Dados, indice, digital.Length);
                indice += digital.Length;
            }
            

            return pacote;
        }

        public static Protocolo.Pacote GetPacoteGravarRegistroBioResp(String cpf, byte[] digital)
        {
            Protocolo.Pacote pacote = new Protocolo.Pacote();
            pacote.Comando = (byte)emConstantes.SET_DIGITAL_RESP;
            // The responsible person's packet holds one template after the CPF's 6 BCD bytes, so
            // its length is the record size plus 6.
            pacote.TamDados = (UInt16)(emConstantes.TAMANHO_REGISTRO_DIGITAL + 6);

            //inserir o cpf na posição
            Array.Copy(ConvertToBinaryCodedDecimal(false, cpf.PadLeft(12, '0')), 0, pacote.Dados, 0, 6);
            
            Array.Copy(digital, 0, pacote.Dados, 6, digital.Length);

            return pacote;
        }

    }
}
