/*
 * These tests call the Comunicador singleton and the operation classes against a simulated clock
 * that Ambiente sets up. The text passed to Ambiente sets the clock's state, and an optional
 * lambda adjusts its Parametros. Each test opens an Ambiente in a using block, so its folder,
 * parameters and clock exist only for that test. Calls return integer codes, with zero as success.
 * Results are read back from InterfaceNT.InfoEquipamento, from files in ambiente.Pasta, or from
 * the clock's own properties. Several tests change Parametros between calls, so the order of the
 * calls matters.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using NORDARIX.Defs;
using NORDARIX.Modelo;
using NORDARIX.NET;
using NORDARIX.Operacoes;
using Xunit;

namespace NORDARIX.Tests
{
    public class RelogioTests
    {
        [Fact]
        public void ObterDataHoraREP_LeOSerialEAHoraDoRelogio()
        {
            using (new Ambiente(Ambiente.EstadoPadrao + "RELOGIO=24/12/2025 18:30\n"))
            {
                Assert.Equal(0, Comunicador.Instance.ObterDataHoraREP());
                Assert.Equal(Ambiente.Serie, InterfaceNT.InfoEquipamento.NumeroSerie);
                // The clock keeps running after it is set to 18:30, so the reading may fall
                // anywhere in that minute or exactly at the next one.
                Assert.InRange(InterfaceNT.InfoEquipamento.DataHora, new DateTime(2025, 12, 24, 18, 30, 0), new DateTime(2025, 12, 24, 18, 31, 0));
            }
        }

        [Fact]
        public void ObterDataHoraREP_ComJanela_MostraSerialDataEHoraAteSerFechada()
        {
            using (new Ambiente(Ambiente.EstadoPadrao + "RELOGIO=24/12/2025 18:30\n", p => p.ModoOculto = false))
            {
                string texto = null;
                // The answer is registered before the call because, with ModoOculto off, the call
                // shows a window and waits for it to be closed. FecharAoTerminar closes it and
                // hands the window's text to the lambda.
                Janelas.Responder(() => Janelas.FecharAoTerminar(t => texto = t));
                Assert.Equal(0, Comunicador.Instance.ObterDataHoraREP());
                // The expected text uses the current culture's short date and time formats, so the
                // assertion matches whatever culture runs the test.
                Assert.Equal(string.Format("Horário do REP nº {0}: {1} {2}", Ambiente.Serie,
                    new DateTime(2025, 12, 24).ToShortDateString(), new DateTime(2025, 12, 24, 18, 30, 0).ToShortTimeString()), texto);
            }
        }

        [Fact]
        public void Conectar_RecusaSenhaErradaOutroSerialETentativasDemais()
        {
            using (var ambiente = new Ambiente())
            {
                // A serial that differs from the simulated clock's Ambiente.Serie makes the call
                // return 20994 instead of 0.
                ambiente.Parametros.NumeroSerie = "00004004330009999";
                Assert.Equal(20994, Comunicador.Instance.ObterDataHoraREP());

                ambiente.Parametros.NumeroSerie = Ambiente.Serie;
                ambiente.Parametros.SenhaDados = "654321";
                // The wrong SenhaDados returns 20993 on each of three calls.
                Assert.Equal(20993, Comunicador.Instance.ObterDataHoraREP());
                Assert.Equal(20993, Comunicador.Instance.ObterDataHoraREP());
                Assert.Equal(20993, Comunicador.Instance.ObterDataHoraREP());
                ambiente.Parametros.SenhaDados = Ambiente.Senha;
                // After those three failures even the right password returns 20996. Failed tries
                // are therefore counted across calls, so these lines must keep this order.
                Assert.Equal(20996, Comunicador.Instance.ObterDataHoraREP());
            }
        }

        [Fact]
        public void Conectar_SemEnderecoIP_LocalizaORelogioPeloSerial()
        {
            // The case without an IP runs inside the callback passed to RedeIsolada.Executar.
            RedeIsolada.Executar(() =>
            {
                // With EnderecoIP empty, the connection finds the clock by serial. The NumeroSerie
                // read back shows which clock answered.
                using (var ambiente = new Ambiente(ajustar: p => p.EnderecoIP = ""))
                {
                    Assert.Equal(0, Comunicador.Instance.ObterDataHoraREP());
                    Assert.Equal(Ambiente.Serie, InterfaceNT.InfoEquipamento.NumeroSerie);

                    ambiente.Parametros.NumeroSerie = "00004004330009999";
                    // A serial with no clock behind it returns 20741 in this mode.
                    Assert.Equal(20741, Comunicador.Instance.ObterDataHoraREP());
                }
            });
        }

        [Fact]
        public void Conectar_SemRelogioNaPorta_RespondeErroDoComunicador()
        {
            using (var ambiente = new Ambiente())
            {
                // Once the simulated clock is stopped nothing answers, and the call returns
                // 0x5100.
                ambiente.Relogio.Parar();
                Assert.Equal(0x5100, Comunicador.Instance.ObterDataHoraREP());
            }
        }

        [Fact]
        public void AjustarDataHoraREP_AcertaORelogioPeloComputador()
        {
            using (var ambiente = new Ambiente(Ambiente.EstadoPadrao + "RELOGIO=01/01/2020 00:00\n"))
            {
                Assert.Equal(0, Comunicador.Instance.AjustarDataHoraREP());
                // AjustarDataHoraREP copies the computer's time into the clock, so Agora must fall
                // within two seconds of DateTime.Now.
                Assert.InRange(ambiente.Relogio.Agora, DateTime.Now.AddSeconds(-2), DateTime.Now.AddSeconds(2));
            }
        }

        [Fact]
        public void ObterAutonomiaBobina_CalculaComprovantesRestantes()
        {
            using (new Ambiente())
            {
                LeituraAutonomiaBobina leitura = new LeituraAutonomiaBobina();
                Assert.Equal(0, leitura.Executar(false, true));
                // 2800 lines over 100 receipts: 28 lines; 980000 / (35 * 28) = 1000.
                Assert.Equal(1000u, leitura.TotalComprovantes());
            }
        }

        [Fact]
        public void Coletar_GravaOAfdComCabecalhoRegistrosERodape()
        {
            // The Replace puts Ç and Ã into the company name. This checks both that the file is
            // written in code page 1252 and that the CRC is computed over those bytes.
            using (var ambiente = new Ambiente(Ambiente.EstadoPadrao.Replace("EMPRESA EXEMPLO", "EMPRESA AÇÃO") + "RELOGIO=30/11/2026 07:00\n"))
            {
                Assert.Equal(0, Comunicador.Instance.Coletar());
                // Single fails if no AFD file, or more than one, carries this serial.
                string arquivo = Directory.GetFiles(ambiente.Pasta, "CD-AFD*-" + Ambiente.Serie + ".txt").Single();
                string[] linhas = File.ReadAllLines(arquivo, Encoding.GetEncoding(1252));

                // Six lines: one header, four records and one trailer beginning with 999999999.
                Assert.Equal(6, linhas.Length);
                Assert.StartsWith("0000000001111222333000181000000000000EMPRESA AÇÃO LTDA", linhas[0]);
                // From offset 187, 33 characters hold the serial followed by 16 digits fixed by
                // the clock state.
                Assert.Equal(Ambiente.Serie + "3011202602122026", linhas[0].Substring(187, 33));
                AssertCrcDaLinha(linhas[0]);
                Assert.StartsWith("0000000012301120260700", linhas[1]);
                AssertCrcDaLinha(linhas[1]);
                Assert.StartsWith("0000000023011220260800012345678901", linhas[2]);
                Assert.StartsWith("0000000043021220261759023456789012", linhas[4]);
                Assert.Equal("999999999000000001000000003000000000000000000000000000", linhas[5].Substring(0, 54));

                // ModoIncremental appends to the file of the same name, which holds the second it
                // is opened in: the first run stands under the names of the next seconds too.
                DateTime agora = DateTime.Now;
                // Ten seconds covers the time the incremental run may take to open its file.
                // File.Exists leaves the original file itself untouched.
                for (int segundo = 0; segundo < 10; segundo++)
                {
                    string nome = ambiente.Arquivo(string.Format("CD-AFD{0:ddMMyy-HHmmss}-{1}.txt", agora.AddSeconds(segundo), Ambiente.Serie));
                    if (!File.Exists(nome))
                        File.Copy(arquivo, nome);
                }
                ambiente.Parametros.ModoIncremental = true;
                Assert.Equal(0, Comunicador.Instance.Coletar());
                // Exactly one file must have 12 lines: the first run's 6 lines plus the second
                // run's 6.
                string[] duasColetas = Directory.GetFiles(ambiente.Pasta, "CD-AFD*.txt")
                    .Select(a => File.ReadAllLines(a, Encoding.GetEncoding(1252))).Single(l => l.Length == 12);
                // Appending leaves the first run unchanged, and its second header starts at index
                // 6.
                Assert.Equal(linhas, duasColetas.Take(6));
                Assert.Equal(Ambiente.Serie + "3011202602122026", duasColetas[6].Substring(187, 33));
                AssertCrcDaLinha(duasColetas[6]);
            }
        }

        /// <summary>
        /// The last four characters of an AFD line are the CRC-16-CCITT of the rest, in the file's
        /// code page 1252.
        /// </summary>
        private static void AssertCrcDaLinha(string linha)
        {
            // The checksum covers every character except the last four, encoded in code page 1252,
            // with the NonZero1 initial value.
            ushort crc = new Crc16Ccitt(InitialCrcValue.NonZero1).ComputeChecksum(Encoding.GetEncoding(1252).GetBytes(linha.Substring(0, linha.Length - 4)));
            // X4 gives four uppercase hex digits padded with zeros, so a CRC of 0x0A1F must appear
            // as 0A1F.
            Assert.Equal(crc.ToString("X4"), linha.Substring(linha.Length - 4));
        }

        [Fact]
        public void ColetarUSB_MoveOsAfdDoRelogioDoPenDriveParaAColeta()
        {
            using (var ambiente = new Ambiente())
            {
                string penDrive = ambiente.Arquivo("pendrive");
                Directory.CreateDirectory(penDrive);
                File.WriteAllText(Path.Combine(penDrive, "CD-AFD011226-080000-001234.txt"), "afd");
                // A second file with suffix 009999 sits next to the 001234 file. Only the 001234
                // file may be moved.
                File.WriteAllText(Path.Combine(penDrive, "CD-AFD011226-080000-009999.txt"), "outro relógio");
                ambiente.Parametros.CaminhoColeta = ambiente.Arquivo("coleta");
                Directory.CreateDirectory(ambiente.Parametros.CaminhoColeta);

                // UnidadePenDrive is given the folder with a trailing backslash.
                ColetaUSB coleta = new ColetaUSB { UnidadePenDrive = penDrive + "\\" };
                Assert.Equal(0, coleta.Executar(false, true));

                Assert.Equal("afd", File.ReadAllText(Path.Combine(ambiente.Parametros.CaminhoColeta, "CD-AFD011226-080000-001234.txt")));
                Assert.Equal(new[] { "CD-AFD011226-080000-009999.txt" }, Directory.GetFiles(penDrive).Select(Path.GetFileName));

                // A file that cannot be moved fails the collection and stays on the pen drive.
                File.WriteAllText(Path.Combine(penDrive, "CD-AFD021226-080000-001234.txt"), "afd 2");
                // A CaminhoColeta that does not exist makes the move fail.
                ambiente.Parametros.CaminhoColeta = ambiente.Arquivo("nao-existe");
                Assert.Equal(RetornoDefs.ERRO_COMUNICADOR_ERRO_GERAL, new ColetaUSB { UnidadePenDrive = penDrive + "\\" }.Executar(false, true));
                Assert.True(File.Exists(Path.Combine(penDrive, "CD-AFD021226-080000-001234.txt")));
            }
        }

        [Fact]
        public void GerarListaUsuarios_GravaUmaLinhaDeLarguraFixaPorFuncionario()
        {
            using (var ambiente = new Ambiente())
            {
                // The list is written to the path in CaminhoArquivo.
                ambiente.Parametros.CaminhoArquivo = ambiente.Pasta + "\\lista.txt";
                Assert.Equal(0, Comunicador.Instance.GerarListaUsuarios());
                // Each line holds a 16-digit field, a 12-digit field, the name padded to 52
                // characters and SIM or NAO, separated by semicolons, with no trailing padding.
                Assert.Equal(new[]
                {
                    "0000000000001001;012345678901;" + "JOSE DA SILVA".PadRight(52) + ";SIM",
                    "0000000000001002;023456789012;" + "MARIA SOUZA".PadRight(52) + ";NAO",
                }, File.ReadAllLines(ambiente.Arquivo("lista.txt")));

                ambiente.Parametros.CaminhoArquivo = ambiente.Pasta + "\\nao-existe\\lista.txt";
                // A path whose folder does not exist makes GerarListaUsuarios return
                // RetornoDefs.ERRO, so the call does not create the folder.
                Assert.Equal(RetornoDefs.ERRO, Comunicador.Instance.GerarListaUsuarios());
            }
        }

        [Fact]
        public void ObterChavePublica_DevolveAChaveDoRelogio()
        {
            using (var ambiente = new Ambiente())
            {
                string chave;
                // The key comes back through the out parameter, and the return value is only the
                // status code.
                Assert.Equal(0, Comunicador.Instance.ObterChavePublica(out chave));
                Assert.Equal(ambiente.Relogio.ChavePublica, chave);
            }
        }
    }
}
