/*
 * Exercises the fingerprint operations of the shared Comunicador against the simulated clock that
 * each Ambiente starts. It covers backup and restore of .bcm files, listing users, reading,
 * writing and deleting one user's templates, the management window, and capture from a USB reader.
 * The ajustar callback picks the operation and its file through DadoExtra ("b" or "r") and
 * CaminhoArquivo. Results are checked both through return codes and by reading the clock's state
 * directly. Template and VerificarBackup are shared by several tests, and VerificarBackup checks
 * the backup layout byte by byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NORDARIX.BaseDados;
using NORDARIX.Defs;
using NORDARIX.GB;
using NORDARIX.Modelo;
using NORDARIX.NET;
using NORDARIX.Operacoes;
using Xunit;

namespace NORDARIX.Tests
{
    public class BiometriaTests
    {
        /// <summary>
        /// Cuts the fingerprint for the given seed down to its first 499 bytes, the template size
        /// that the communicator reads and writes; the clock stores one extra byte, as
        /// GravarTemplatesUsuario shows below.
        /// </summary>
        private static string Template(int semente)
        {
            return Convert.ToBase64String(Convert.FromBase64String(Ambiente.Digital(semente)), 0, 499);
        }

        /// <summary>
        /// Header (responsáveis, digitais, funcionários, digitais por funcionário, tamanho) and the
        /// records: PIS, count and 500-byte fingerprints.
        /// </summary>
        private static void VerificarBackup(string arquivo)
        {
            byte[] bcm = File.ReadAllBytes(arquivo);
            // The header is five little-endian ushorts in bytes 0 to 9; the size field reads 498
            // although each fingerprint below takes 500 bytes.
            Assert.Equal(new ushort[] { 1, 3, 1, 5, 498 }, Enumerable.Range(0, 5).Select(i => BitConverter.ToUInt16(bcm, 2 * i)));
            // The first record starts at byte 10 with the employee's PIS as 6 bytes, compared
            // through their hex digits; byte 16 holds the fingerprint count.
            Assert.Equal("012345678901", BitConverter.ToString(bcm, 10, 6).Replace("-", ""));
            Assert.Equal(2, bcm[16]);
            // Fingerprints follow from byte 17 at 500 bytes each, so the employee's second one
            // starts at 517; the first one is not compared.
            Assert.Equal(Convert.FromBase64String(Ambiente.Digital(2)), bcm.Skip(17 + 500).Take(500));
            // The responsible's record begins right after the two fingerprints, at 17 + 2 × 500 =
            // 1017; byte 1023, between its 6-byte identifier and its fingerprint, is not checked.
            Assert.Equal("011144477735", BitConverter.ToString(bcm, 1017, 6).Replace("-", ""));
            Assert.Equal(Convert.FromBase64String(Ambiente.Digital(3)), bcm.Skip(1024).Take(500));
            // The fingerprint starts at 1024 and ends at 1524, so nothing follows the
            // responsible's single fingerprint.
            Assert.Equal(1524, bcm.Length);
        }

        /// <summary>
        /// Builds a clock state with Ambiente's serial, password and responsible and one employer,
        /// but no fingerprints. JOSE is added as an employee flagged SIM only when asked, giving
        /// restores an empty target.
        /// </summary>
        private static string EstadoSemDigitais(bool comJose)
        {
            return "SERIE=" + Ambiente.Serie + "\nSENHA=" + Ambiente.Senha + "\n" +
                "EMPREGADOR=1;11222333000181;000000000000;EMPRESA EXEMPLO LTDA;RUA DAS FLORES 100\n" +
                (comJose ? "FUNCIONARIO=000000001001;012345678901;JOSE DA SILVA;SIM\n" : "") +
                "RESPONSAVEL=" + Ambiente.Cpf + "\n";
        }

        [Fact]
        public void GerenciamentoBiometrico_Backup_GravaAsDigitaisDeUsuariosEResponsaveis()
        {
            // DadoExtra "b" with CaminhoArquivo set makes GerenciamentoBiometrico back up the
            // clock's fingerprints to that file.
            using (var ambiente = new Ambiente(ajustar: p => p.DadoExtra = "b"))
            {
                ambiente.Parametros.CaminhoArquivo = ambiente.Arquivo("digitais.bcm");
                Assert.Equal(0, Comunicador.Instance.GerenciamentoBiometrico());
                VerificarBackup(ambiente.Arquivo("digitais.bcm"));

                // A path inside a folder that doesn't exist makes the write fail with 21248.
                ambiente.Parametros.CaminhoArquivo = ambiente.Arquivo("nao-existe/digitais.bcm");
                Assert.Equal(21248, Comunicador.Instance.GerenciamentoBiometrico());

                ambiente.Parametros.CaminhoArquivo = ambiente.Arquivo("digitais.bcm");
                // Once the clock is stopped, a valid path returns the same code, so the code does
                // not point only at the file.
                ambiente.Relogio.Parar();
                Assert.Equal(21248, Comunicador.Instance.GerenciamentoBiometrico());
            }
        }

        [Fact]
        public void GerenciamentoBiometrico_Restore_GravaAsDigitaisNoRelogio_EContaAsIgnoradas()
        {
            // The backup goes to the temp folder, outside every Ambiente's folder, so it outlives
            // the first Ambiente and feeds the next ones.
            string backup = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".bcm");
            using (new Ambiente(ajustar: p => { p.DadoExtra = "b"; p.CaminhoArquivo = backup; }))
                Assert.Equal(0, Comunicador.Instance.GerenciamentoBiometrico());

            // The restore target has JOSE but no fingerprints, so any found afterwards came from
            // the file.
            using (var ambiente = new Ambiente(EstadoSemDigitais(true), p => { p.DadoExtra = "r"; p.CaminhoArquivo = backup; }))
            {
                Assert.Equal(0, Comunicador.Instance.GerenciamentoBiometrico());
                RelogioREP.Estado estado = ambiente.Relogio.Estado;
                // The employee gets back the fingerprints of seeds 1 and 2 in order, and the
                // responsible gets seed 3.
                Assert.Equal(new[] { Ambiente.Digital(1), Ambiente.Digital(2) },
                    estado.LocalizarUsuario("012345678901").Digitais.Select(id => Convert.ToBase64String(estado.Digitais[id])));
                Assert.Equal(Ambiente.Digital(3), Convert.ToBase64String(estado.Digitais[estado.Responsaveis[0].Digitais[0]]));

                ambiente.Relogio.Parar();
                Assert.Equal(21248, Comunicador.Instance.GerenciamentoBiometrico());
            }

            // Without JOSE on the clock, his record in the backup has no user to attach to.
            using (var ambiente = new Ambiente(EstadoSemDigitais(false)))
            {
                int alertas;
                int quantidade;
                // Calling GerenciamentoBiometrico directly exposes counts that the public entry
                // point doesn't return: one alert, a quantity of 4, and a single fingerprint
                // reaching the clock.
                Assert.True(new GerenciamentoBiometrico().EfetuarRestoreDigitais(backup, out alertas, out quantidade));
                Assert.Equal(1, alertas);
                Assert.Equal(4, quantidade);
                Assert.Single(ambiente.Relogio.Estado.Digitais);

                // The test file repeats the first employee's 2 fingerprints up to 3000 of them.
                string teste = Path.Combine(Path.GetDirectoryName(typeof(Comunicador).Assembly.Location), Ambiente.Serie + "2.bcm");
                // The test file is written beside the assembly, named after the clock's serial
                // followed by "2.bcm", and is deleted as soon as it is read.
                Assert.True(new GerenciamentoBiometrico().GerarArquivoTesteBiometrico(backup));
                byte[] arquivoTeste = File.ReadAllBytes(teste);
                File.Delete(teste);
                // Its first three header fields read 0, 3000 and 1500: the 3000 fingerprints form
                // 1500 records of two each.
                Assert.Equal(new ushort[] { 0, 3000, 1500 }, Enumerable.Range(0, 3).Select(i => BitConverter.ToUInt16(arquivoTeste, 2 * i)));
                // Each record takes a 6-byte PIS, a 1-byte count and two 500-byte fingerprints,
                // 1007 bytes in all, so the file is 10 + 1500 × 1007 = 1,510,510 bytes.
                Assert.Equal(10 + 1500 * (7 + 2 * 500), arquivoTeste.Length);
            }
        }

        [Fact]
        public void ListaDeUsuariosBiometricos_DaACadaUsuarioOSeuNome()
        {
            // PEDRO is added with a fingerprint but with the flag NAO, which tells whether
            // UtilizaLeitorBio follows the flag or the fingerprints.
            using (new Ambiente(Ambiente.EstadoPadrao + "FUNCIONARIO=000000001003;034567890123;PEDRO ALVES;NAO;" + Ambiente.Digital(4) + "\n"))
            {
                // The Sincronizador works over the connection that InterfaceNT opens, and the
                // finally block closes it even when an assertion fails.
                Assert.Equal(0, InterfaceNT.Conectar());
                try
                {
                    MemoryStream usuarios;
                    MemoryStream responsaveis;
                    Sincronizador sincronizador = new Sincronizador();
                    Assert.True(sincronizador.ObterStreamViaRede(out usuarios, true));
                    Assert.True(sincronizador.ObterStreamResponsavel(out responsaveis));
                    List<Funcionario> lista = null;
                    int digitais;
                    int totalResponsaveis;
                    // The list is built from the user stream and the responsible stream, and lista
                    // starts null and is filled by reference. PEDRO comes out False despite his
                    // fingerprint, so the flag decides.
                    Assert.True(sincronizador.ObterListaUsuariosBiometricos(usuarios, responsaveis, ref lista, out digitais, out totalResponsaveis));
                    // Maria, who has no fingerprints, stands between them in the clock's table.
                    Assert.Equal(new[] { "JOSE DA SILVA:True", "PEDRO ALVES:False" }, lista.Take(2).Select(f => f.Nome + ":" + f.UtilizaLeitorBio));
                }
                finally
                {
                    InterfaceNT.Desconectar();
                }
            }
        }

        [Fact]
        public void GerenciamentoBiometrico_Tela_AbreEFazOBackupEscolhido()
        {
            // ModoOculto false shows the operation's windows, so Janelas has to answer them from
            // timer ticks while GerenciamentoBiometrico runs.
            using (var ambiente = new Ambiente(ajustar: p => p.ModoOculto = false))
            {
                string arquivo = ambiente.Arquivo("tela.bcm");
                bool backup = false;
                Janelas.Responder(
                    () =>
                    {
                        // Returning false until the management window is open makes Janelas retry
                        // this step on its next tick.
                        FGerenciamentoBiometrico tela = Janelas.Aberta<FGerenciamentoBiometrico>();
                        if (tela == null)
                            return false;
                        // The user's choice of file and button, past the file dialog.
                        IGerenciamentoBiometrico gerenciamento = (IGerenciamentoBiometrico)typeof(FGerenciamentoBiometrico)
                            .GetField("gerenciamento", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tela);
                        backup = gerenciamento.EfetuarBackupDigitais(arquivo);
                        // Closing the management window lets the operation end. The second step
                        // then clicks Fechar on the operation window once that button is enabled.
                        Janelas.Controle<Button>(tela, "btnFechar").PerformClick();
                        return true;
                    },
                    () => Janelas.FecharAoTerminar(t => { }));
                // With the windows shown the call returns 1, not the 0 of the hidden runs, so the
                // backup itself is checked through the file.
                Assert.Equal(1, Comunicador.Instance.GerenciamentoBiometrico());
                Assert.True(backup);
                VerificarBackup(arquivo);
            }
        }

        [Fact]
        public void ListarUsuariosBiometria_DevolvePisEQuantidadeDeDigitais()
        {
            using (var ambiente = new Ambiente())
            {
                // Opens the biometric session to the simulated clock on the loopback address and
                // the port it listens on, with the serial, password and CPF that the clock
                // expects.
                Assert.Equal(0, Comunicador.Instance.InicializarGerenciamentoBio(Ambiente.Serie, Ambiente.Senha, Ambiente.Cpf, "127.0.0.1", ambiente.Relogio.Porta.ToString()));
                KeyValuePair<string, string>[] lista;
                Assert.Equal(0, Comunicador.Instance.ListarUsuariosBiometria(out lista));
                // Each pair is a PIS and its fingerprint count as text, in the clock's order;
                // MARIA is listed with 0.
                Assert.Equal(new[] { "012345678901=2", "023456789012=0" }, lista.Select(p => p.Key + "=" + p.Value));
            }
        }

        [Fact]
        public void TemplatesUsuario_LeGravaEExcluiAsDigitaisDeUmUsuario()
        {
            using (var ambiente = new Ambiente())
            {
                string[] templates;
                // Templates come back as 499-byte Base64 strings, so they equal the cut
                // fingerprints that Template returns.
                Assert.Equal(0, Comunicador.Instance.LerTemplatesUsuario("012345678901", out templates));
                Assert.Equal(new[] { Template(1), Template(2) }, templates);

                Assert.Equal(0, Comunicador.Instance.GravarTemplatesUsuario("023456789012", new[] { Template(7) }));
                RelogioREP.Usuario maria = ambiente.Relogio.Estado.LocalizarUsuario("023456789012");
                // The clock keeps the written template padded with one zero byte, to 500 bytes.
                Assert.Equal(Convert.FromBase64String(Template(7)).Concat(new byte[1]), ambiente.Relogio.Estado.Digitais[maria.Digitais.Single()]);
                Assert.Equal(0, Comunicador.Instance.LerTemplatesUsuario("023456789012", out templates));
                Assert.Equal(new[] { Template(7) }, templates);

                // Excluding removes JOSE's fingerprints from the clock's table as well as from his
                // record. Besides the responsible's, only MARIA's fingerprint remains.
                Assert.Equal(0, Comunicador.Instance.ExcluirTemplatesUsuario("012345678901"));
                Assert.Empty(ambiente.Relogio.Estado.LocalizarUsuario("012345678901").Digitais);
                Assert.Single(ambiente.Relogio.Estado.Digitais.Keys.Except(ambiente.Relogio.Estado.Responsaveis[0].Digitais));
            }
        }

        [Fact]
        public void TemplatesUsuario_RecusaPisAusenteTemplateInvalidoERelogioFora()
        {
            using (var ambiente = new Ambiente())
            {
                string[] templates;
                // An unknown PIS fails with the listing error and still leaves templates as an
                // empty array, not null.
                Assert.Equal(RetornoDefs.ERRO_NAO_PRESENTE_NA_LISTAGEM, Comunicador.Instance.LerTemplatesUsuario("099999999999", out templates));
                Assert.Empty(templates);
                Assert.Equal(RetornoDefs.ERRO_NAO_PRESENTE_NA_LISTAGEM, Comunicador.Instance.GravarTemplatesUsuario("099999999999", new[] { Template(7) }));
                Assert.Equal(RetornoDefs.ERRO_NAO_PRESENTE_NA_LISTAGEM, Comunicador.Instance.ExcluirTemplatesUsuario("099999999999"));
                // A 500-byte array of zeros and a string that isn't Base64 are both refused, and
                // MARIA is left with no fingerprints, as the check below shows.
                Assert.Equal(RetornoDefs.ERRO_PARAMETRO_INVALIDO, Comunicador.Instance.GravarTemplatesUsuario("023456789012", new[] { Convert.ToBase64String(new byte[500]) }));
                Assert.Equal(RetornoDefs.ERRO_PARAMETRO_INVALIDO, Comunicador.Instance.GravarTemplatesUsuario("023456789012", new[] { "***" }));
                Assert.Empty(ambiente.Relogio.Estado.LocalizarUsuario("023456789012").Digitais);

                // With the clock stopped, the listing fails and lista is an empty array rather
                // than null.
                ambiente.Relogio.Parar();
                KeyValuePair<string, string>[] lista;
                Assert.Equal(RetornoDefs.ERRO_FALHA_OBTER_LISTA_FUNCIONARIOS, Comunicador.Instance.ListarUsuariosBiometria(out lista));
                Assert.Empty(lista);
            }
        }

        [Fact]
        public void Capturar_LeAsDigitaisDoLeitorUsb()
        {
            string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".fir");
            try
            {
                // Capture reads from the file named by UCBIOBSP_FIR. That file doesn't exist yet,
                // so no reader is found and template comes back as an empty string.
                Environment.SetEnvironmentVariable("UCBIOBSP_FIR", arquivo);
                string template;
                string[] templates;
                Assert.Equal(RetornoDefs.ERRO_LEITOR_BIO_USB_NAO_ENCONTRADO, Comunicador.Instance.Capturar1Digital(IntPtr.Zero, 5, out template));
                Assert.Equal("", template);

                // An existing but empty file counts as a reader that captured no fingerprint.
                File.WriteAllText(arquivo, "");
                Assert.Equal(RetornoDefs.ERRO_NENHUMA_DIGITAL_CAPTURADA, Comunicador.Instance.CapturarDigitais(out templates));

                File.WriteAllLines(arquivo, Enumerable.Range(1, 6).Select(Template));
                // Six templates are written, one per line: Capturar1Digital takes the first line,
                // and CapturarDigitais takes the first five and leaves the sixth out.
                Assert.Equal(0, Comunicador.Instance.Capturar1Digital(IntPtr.Zero, 5, out template));
                Assert.Equal(Template(1), template);
                Assert.Equal(0, Comunicador.Instance.CapturarDigitais(out templates));
                Assert.Equal(Enumerable.Range(1, 5).Select(Template), templates);
            }
            finally
            {
                // The environment variable is process-wide, so it is cleared here for the tests
                // that follow.
                Environment.SetEnvironmentVariable("UCBIOBSP_FIR", null);
            }
        }
    }
}
