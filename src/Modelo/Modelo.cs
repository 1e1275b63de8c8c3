/*
 * Turns device response packets into model objects by reading fixed byte offsets in each packet's
 * Dados array. Fields arrive in several encodings: bytes printed as hex digits (identity numbers,
 * serials), packed decimal digits, ASCII hex digits, Windows-1252 text, and a character shift for
 * names. Each record parser runs inside a try block. The catch logs the packet bytes through
 * Comunicador.Instance.LogEventos and rethrows, so callers still receive the exception.
 * PonteiroMRP carries the two addresses decoded by getPonteiroMRP and the byte span between them.
 */
using NORDARIX.Exceptions;
using NORDARIX.Protocolo;
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace NORDARIX.Modelo
{
    /// <summary>
    /// Holds two addresses read from a command-9 reply; both stay 0 when getPonteiroMRP skips
    /// decoding.
    /// </summary>
    internal class PonteiroMRP
    {
        public int EPL { get; set; }

        public int EPG { get; set; }

        /// <summary>
        /// Span from EPL to EPG, e.g. EPL 0x100 and EPG 0x180 give 128; it is negative when EPG is
        /// below EPL.
        /// </summary>
        public int TotalBytesLeitura
        {
            get
            {
                return EPG - EPL;
            }
        }
    }

    internal static class FactoryModelo
    {

        /// <summary>
        /// Packs a 0–99 value as two decimal digits in one byte: 42 becomes 2 + 4 * 16 = 0x42.
        /// </summary>
        private static byte Bin2Bcd(byte valor)
        {
            valor = (byte)((valor % 10) + ((valor / 10) * 16));
            return valor;
        }

        public static Empregador getEmpregador(PacoteResposta pacote)
        {
            try
            {
                Empregador empregador = new Empregador();
                // A null packet or null data is error 1, and any length other than 266 is error 2.
                // Both are thrown inside the try, so the catch below logs them a second time.
                if (pacote == null || pacote.Dados == null)
                {
                    PacoteDadosInvalidosException ex = new PacoteDadosInvalidosException(1);
                    Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de obter as informações da empresa.", ex);
                    throw ex;
                }
                else if (pacote.Dados.Length != 266)
                {
                    PacoteDadosInvalidosException ex = new PacoteDadosInvalidosException(2);
                    Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de obter as informações da empresa.\r\nPacote recebido: " + BitConverter.ToString(pacote.GetBufferPacote()), ex);
                    throw ex;
                }
                else
                {
                    // Byte 2 holds a digit value; adding 48 maps it to its ASCII character, so 1
                    // becomes "1".
                    empregador.TipoIdentificador = Convert.ToString(Convert.ToChar(pacote.Dados[2] + 48));
                    // Each byte prints as two hex digits, so 7 bytes give 14 characters, and
                    // packed decimal bytes read as plain digits, e.g. 0x12 0x34 gives "1234".
                    empregador.CpfCnpj = BitConverter.ToString(pacote.Dados, 3, 7).Replace("-", "");
                    empregador.Cei = BitConverter.ToString(pacote.Dados, 10, 6).Replace("-", "");
                    // The two text fields fill offsets 16–165 and 166–265, which is why the data
                    // must be exactly 266 bytes.
                    empregador.RazaoSocial = Encoding.GetEncoding(1252).GetString(pacote.Dados, 16, 150);
                    empregador.LocalPrestacao = Encoding.GetEncoding(1252).GetString(pacote.Dados, 166, 100);
                    return empregador;
                }
            }
            catch (Exception e)
            {
                // The null test keeps the logging call itself from failing when the packet is
                // missing.
                Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de obter as informações da empresa.\r\nPacote recebido: " + (pacote == null ? "" : BitConverter.ToString(pacote.GetBufferPacote())), e);
                throw e;
            }
        }

        /// <summary>
        /// No length check is made: Dados needs at least 122 bytes (18 + 104) for the key copy, and
        /// errors here propagate unlogged.
        /// </summary>
        public static InfoREP getInfoREP(PacoteResposta pctSaudacao)
        {
            InfoREP info = new InfoREP();
            // The first 9 bytes give 18 hex digits; the leading digit is dropped to keep 17.
            info.NumeroSerie = Regex.Replace(BitConverter.ToString(pctSaudacao.Dados, 0, 9), "-", "").Substring(1, 17);

            // Each time field is one packed decimal byte, high nibble tens and low nibble units,
            // e.g. 0x59 gives 5 * 10 + 9 = 59.
            int segundo = (pctSaudacao.Dados[9] & 0xf) + (((pctSaudacao.Dados[9] & 0xf0) >> 4) * 10);
            int minuto = (pctSaudacao.Dados[10] & 0xf) + (((pctSaudacao.Dados[10] & 0xf0) >> 4) * 10);
            int hora = (pctSaudacao.Dados[11] & 0xf) + (((pctSaudacao.Dados[11] & 0xf0) >> 4) * 10);
            int dia = (pctSaudacao.Dados[12] & 0xf) + (((pctSaudacao.Dados[12] & 0xf0) >> 4) * 10);
            int mes = (pctSaudacao.Dados[14] & 0xf) + (((pctSaudacao.Dados[14] & 0xf0) >> 4) * 10);
            // Two-digit packed year added to 2000, so 0x07 gives 2000 + 7.
            int ano = 2000 +(pctSaudacao.Dados[15] & 0xf) +  (((pctSaudacao.Dados[15] & 0xf0) >> 4) * 10);

            // DateTime throws for out-of-range parts such as month 0 or day 31 in a 30-day month.
            info.DataHora = new DateTime(ano, mes, dia, hora, minuto, segundo);
            // Major and minor are raw byte values, and the minor is padded to two digits: 3 and 5
            // become "3.05".
            info.VersaoFirmware = string.Format("{0}.{1:d2}", pctSaudacao.Dados[16], pctSaudacao.Dados[17]);
            info.ChavePublicaREP = new byte[104];
            Array.Copy(pctSaudacao.Dados, 18, info.ChavePublicaREP, 0, info.ChavePublicaREP.Length);
            return info;
        }

        public static PonteiroMRP getPonteiroMRP(PacoteResposta pacote)
        {
            PonteiroMRP ponteiro;
            try
            {
                ponteiro = new PonteiroMRP();
                // Decodes only a command-9 reply with at least 18 data bytes (two 8-digit fields
                // from offset 2); otherwise both addresses are returned as 0.
                if (pacote != null && pacote.Comando == 9 && pacote.TamDados >= 18)
                {
                    // Each byte is an ASCII hex digit, least significant first: 'A' then '1' give
                    // 0xA + (0x1 << 4) = 0x1A. A top digit of 8 or more sets the sign bit and
                    // makes the int negative. A non-hex character makes Convert.ToByte throw
                    // FormatException.
                    ponteiro.EPL = Convert.ToByte(Convert.ToChar(pacote.Dados[2]).ToString(), 16);
                    ponteiro.EPL += Convert.ToByte(Convert.ToChar(pacote.Dados[3]).ToString(), 16) << 4;
                    ponteiro.EPL += Convert.ToByte(Convert.ToChar(pacote.Dados[4]).ToString(), 16) << 8;
                    ponteiro.EPL += Convert.ToByte(Convert.ToChar(pacote.Dados[5]).ToString(), 16) << 12;
                    ponteiro.EPL += Convert.ToByte(Convert.ToChar(pacote.Dados[6]).ToString(), 16) << 16;
                    ponteiro.EPL += Convert.ToByte(Convert.ToChar(pacote.Dados[7]).ToString(), 16) << 20;
                    ponteiro.EPL += Convert.ToByte(Convert.ToChar(pacote.Dados[8]).ToString(), 16) << 24;
                    ponteiro.EPL += Convert.ToByte(Convert.ToChar(pacote.Dados[9]).ToString(), 16) << 28;
                    // EPG uses the same eight-digit layout in bytes 10–17.
                    ponteiro.EPG = Convert.ToByte(Convert.ToChar(pacote.Dados[10]).ToString(), 16);
                    ponteiro.EPG += Convert.ToByte(Convert.ToChar(pacote.Dados[11]).ToString(), 16) << 4;
                    ponteiro.EPG += Convert.ToByte(Convert.ToChar(pacote.Dados[12]).ToString(), 16) << 8;
                    ponteiro.EPG += Convert.ToByte(Convert.ToChar(pacote.Dados[13]).ToString(), 16) << 12;
                    ponteiro.EPG += Convert.ToByte(Convert.ToChar(pacote.Dados[14]).ToString(), 16) << 16;
                    ponteiro.EPG += Convert.ToByte(Convert.ToChar(pacote.Dados[15]).ToString(), 16) << 20;
                    ponteiro.EPG += Convert.ToByte(Convert.ToChar(pacote.Dados[16]).ToString(), 16) << 24;
                    ponteiro.EPG += Convert.ToByte(Convert.ToChar(pacote.Dados[17]).ToString(), 16) << 28;
                }
            }
            catch (Exception e)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de obter os endereços EPL e EPG da MRP.\r\nPacote recebido: " + BitConverter.ToString(pacote.GetBufferPacote()), e);
                throw e;
            }
            return ponteiro;
        }

        public static RegistroMRPPonto getRegistroPontoMRP(PacoteResposta pacote)
        {
            try
            {
                RegistroMRPPonto registro = new RegistroMRPPonto();
                // Bytes 4 and 5 hold a day count stored as high * 200 + low, on a calendar of
                // twelve 31-day months (372 days a year). For example, 0x0A and 0x64 give 2100.
                // The year is 2100 / 372 = 5, the month 240 / 31 + 1 = 8, and the day 2100 % 31 +
                // 1 = 24.
                int buffer = (pacote.Dados[4] << 8);
                buffer += (pacote.Dados[5]);
                int registroDias = ((buffer >> 8) * 200) + (buffer & 0xff);
                int ano = (registroDias / 372);
                int mes = (((registroDias % 372) / 31) + 1);
                int dia = ((registroDias % 31) + 1);
                // Minutes of the day use bytes 3 and 6 in the same high * 200 + low form, after
                // removing 0xE000. For example, 0xE3 and 0x28 give 3 * 200 + 40 = 640, which is
                // 10:40. Seconds are always 0.
                buffer = (pacote.Dados[3] << 8);
                buffer += (pacote.Dados[6]);
                buffer -= 0xe000;
                registroDias = ((buffer >> 8) * 200) + (buffer & 0xff);
                int hora = registroDias / 60;
                int minuto = registroDias % 60;
                registro.DataHoraGravacao = new DateTime(2000 + ano, mes, dia, hora, minuto, 0);
                // The six PIS bytes become 12 lowercase hex characters, two per byte.
                registro.PIS = string.Format("{0:x2}", pacote.Dados[7]);
                registro.PIS += string.Format("{0:x2}", pacote.Dados[8]);
                registro.PIS += string.Format("{0:x2}", pacote.Dados[9]);
                registro.PIS += string.Format("{0:x2}", pacote.Dados[10]);
                registro.PIS += string.Format("{0:x2}", pacote.Dados[11]);
                registro.PIS += string.Format("{0:x2}", pacote.Dados[12]);
                // The NSR is read by RegistroMRP starting at offset 13.
                registro.SetNSRfromBuffer(pacote.Dados, 13);
                return registro;
            }
            catch (Exception e)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de gerar um registro de ponto para o AFD.\r\nPacote recebido: " + BitConverter.ToString(pacote.GetBufferPacote()), e);
                throw e;
            }
        }

        public static RegistroMRPAjusteRTC getRegistroAjusteRTC(PacoteResposta pacote)
        {
            try
            {
                RegistroMRPAjusteRTC registro = new RegistroMRPAjusteRTC();
                // Both times go through RegistroMRP.GetDataHorafromBuffer, at offsets 4 and 9.
                registro.DataHoraGravacao = RegistroMRP.GetDataHorafromBuffer(pacote.Dados, 4);
                registro.DataHoraAjustada = RegistroMRP.GetDataHorafromBuffer(pacote.Dados, 9);
                // The responsible CPF is six bytes printed as 12 hex digits, followed by the NSR
                // from offset 20.
                registro.CPFResponsavel = string.Format("{0:x2}", pacote.Dados[14]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[15]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[16]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[17]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[18]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[19]);
                registro.SetNSRfromBuffer(pacote.Dados, 20);
                return registro;
            }
            catch (Exception e)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de gerar um registro de ajuste do RTC para o AFD.\r\nPacote recebido: " + BitConverter.ToString(pacote.GetBufferPacote()), e);
                throw e;
            }
        }

        public static RegistroMRPEventoSensivel getRegistroEventoSensivel(PacoteResposta pacote)
        {
            try
            {
                RegistroMRPEventoSensivel registro = new RegistroMRPEventoSensivel();
                registro.DataHoraGravacao = RegistroMRP.GetDataHorafromBuffer(pacote.Dados, 4);
                // The event type is the single byte at offset 9 as two hex digits, e.g. 0x07 gives
                // "07".
                registro.TipoEvento = string.Format("{0:x2}", pacote.Dados[9]);
                registro.SetNSRfromBuffer(pacote.Dados, 10);
                return registro;
            }
            catch (Exception e)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de gerar um registro de evento sensível para o AFD.\r\nPacote recebido: " + BitConverter.ToString(pacote.GetBufferPacote()), e);
                throw e;
            }
        }

        public static RegistroMRPFuncionario getRegistroMRPFuncionario(PacoteResposta pacote)
        {
            try
            {
                RegistroMRPFuncionario registro = new RegistroMRPFuncionario();
                registro.DataHoraGravacao = RegistroMRP.GetDataHorafromBuffer(pacote.Dados, 4);
                // Byte 3 selects the operation: 0xF4 gives 'E', 0xF3 gives 'A', and any other
                // value 'I'.
                registro.Operacao = (pacote.Dados[3] == 0xF4 ? 'E' : pacote.Dados[3] == 0xF3 ? 'A' : 'I');
                registro.CPFResponsavel = string.Format("{0:x2}", pacote.Dados[9]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[10]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[11]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[12]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[13]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[14]);
                registro.PIS = string.Format("{0:x2}", pacote.Dados[15]);
                registro.PIS += string.Format("{0:x2}", pacote.Dados[16]);
                registro.PIS += string.Format("{0:x2}", pacote.Dados[17]);
                registro.PIS += string.Format("{0:x2}", pacote.Dados[18]);
                registro.PIS += string.Format("{0:x2}", pacote.Dados[19]);
                registro.PIS += string.Format("{0:x2}", pacote.Dados[20]);
                registro.Nome = "";
                int i;
                // The name runs from offset 22 up to the sixth-to-last byte. Each byte shifts back
                // to a character, by 32 if it is at most 95 and by 64 otherwise, so 0x21 gives
                // 'A'.
                for (i = 22; i < pacote.Dados.Length - 6; i++)
                {
                    if (pacote.Dados[i] <= 95)
                        registro.Nome += Convert.ToChar(pacote.Dados[i] + 32);
                    else
                        registro.Nome += Convert.ToChar(pacote.Dados[i] + 64);
                }
                // After the loop i equals Dados.Length - 6; the post-increment reads that byte and
                // leaves i at the NSR start in the last five bytes.
                registro.Identificacao = string.Format("{0:x2}", pacote.Dados[i++]);
                registro.SetNSRfromBuffer(pacote.Dados, i);
                return registro;
            }
            catch (Exception e)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de gerar um registro de funcionário para o AFD.\r\nPacote recebido: " + BitConverter.ToString(pacote.GetBufferPacote()), e);
                throw e;
            }
        }

        public static RegistroMRPEmpresa getRegistroMRPEmpresa(PacoteResposta pacote)
        {
            try
            {
                RegistroMRPEmpresa registro = new RegistroMRPEmpresa();
                registro.DataHoraGravacao = RegistroMRP.GetDataHorafromBuffer(pacote.Dados, 4);
                registro.CPFResponsavel = string.Format("{0:x2}", pacote.Dados[9]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[10]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[11]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[12]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[13]);
                registro.CPFResponsavel += string.Format("{0:x2}", pacote.Dados[14]);
                // Same digit-to-character mapping as getEmpregador: 2 becomes '2'.
                registro.TipoIdentificador = Convert.ToChar(pacote.Dados[15] + 48);
                // CPF/CNPJ is seven bytes (14 hex digits) at 16–22, and CEI is six bytes (12
                // digits) at 23–28.
                registro.CPFCNPJ = string.Format("{0:x2}", pacote.Dados[16]);
                registro.CPFCNPJ += string.Format("{0:x2}", pacote.Dados[17]);
                registro.CPFCNPJ += string.Format("{0:x2}", pacote.Dados[18]);
                registro.CPFCNPJ += string.Format("{0:x2}", pacote.Dados[19]);
                registro.CPFCNPJ += string.Format("{0:x2}", pacote.Dados[20]);
                registro.CPFCNPJ += string.Format("{0:x2}", pacote.Dados[21]);
                registro.CPFCNPJ += string.Format("{0:x2}", pacote.Dados[22]);
                registro.CEI += string.Format("{0:x2}", pacote.Dados[23]);
                registro.CEI += string.Format("{0:x2}", pacote.Dados[24]);
                registro.CEI += string.Format("{0:x2}", pacote.Dados[25]);
                registro.CEI += string.Format("{0:x2}", pacote.Dados[26]);
                registro.CEI += string.Format("{0:x2}", pacote.Dados[27]);
                registro.CEI += string.Format("{0:x2}", pacote.Dados[28]);
                registro.RazaoSocial = "";
                int i;
                // The company name takes 150 bytes from offset 29 and the place 100 bytes from
                // 179, with the same 32/64 shift as employee names; the NSR follows at 279.
                for (i = 29; i < 179; i++)
                {
                    if (pacote.Dados[i] <= 95)
                        registro.RazaoSocial += Convert.ToChar(pacote.Dados[i] + 32);
                    else
                        registro.RazaoSocial += Convert.ToChar(pacote.Dados[i] + 64);
                }
                registro.LocalPrestacao = "";
                for (i = 179; i < 279; i++)
                {
                    if (pacote.Dados[i] <= 95)
                        registro.LocalPrestacao += Convert.ToChar(pacote.Dados[i] + 32);
                    else
                        registro.LocalPrestacao += Convert.ToChar(pacote.Dados[i] + 64);
                }
                registro.SetNSRfromBuffer(pacote.Dados, 279);
                return registro;
            }
            catch (Exception e)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de gerar um registro de empresa para o AFD.\r\nPacote recebido: " + BitConverter.ToString(pacote.GetBufferPacote()), e);
                throw e;
            }
        }
    }
}
