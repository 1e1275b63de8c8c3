/*
 * Runs the equipment update end to end against the Ambiente clock. Each test writes the employer,
 * employee and configuration input files into the fixture folder, calls AtualizarEquipamento or
 * AtualizaEquipamento.Executar, and then checks the clock's Estado, the local XML base, the USB
 * script or the registration file. Trial tests write the registration file directly to fake an
 * expired or rewound trial. One test checks the employee file parser on its own, and another
 * checks registration with no server answering.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using NORDARIX.Atualizacao;
using NORDARIX.Defs;
using NORDARIX.Operacoes;
using NORDARIX.RegistroREP;
using Xunit;

namespace NORDARIX.Tests
{
    public class AtualizacaoTests
    {
        /// <summary>
        /// Pads the name to 52 characters. The invalid-line test differs only by an unpadded name,
        /// so this width is what makes its lines valid.
        /// </summary>
        private static string Funcionario(string cracha, string pis, string nome, string leitor)
        {
            return cracha + ";" + pis + ";" + nome.PadRight(52) + ";" + leitor;
        }

        private static void EscreverArquivos(Ambiente ambiente, params string[] funcionarios)
        {
            // Holds the same fields as EMPREGADOR in EstadoPadrao, with the company name padded to
            // 150 characters and the address to 100, ending in CRLF.
            ambiente.Escrever("Empresa.prv", "1;11222333000181;000000000000;" + "NOVA EMPRESA SA".PadRight(150) + ";" + "AV BRASIL 1".PadRight(100) + "\r\n");
            ambiente.Escrever("Funcionarios.prv", string.Join("\r\n", funcionarios) + "\r\n");
            ambiente.Escrever("ConfiguracaoREP.ini",
                "[HorarioVerao]\nInicioVerao=15/10\nFimVerao=20/02\n" +
                "[PARAMETROSGERAIS]\nHabilitaDigitacao=SIM\nModoMarcacaoBiometria=NAO\n" +
                "[CRACHA]\nCodigoBarras=WI\nMascaraCracha=D01D02D03D04D05D06D07D08D09D10D11D12D13D14D15D16\n");
        }

        /// <summary>
        /// Badge 1001 keeps JOSE's PIS but gives a longer name, 1003 is new, and MARIA's 1002 is
        /// absent, so a full update should leave exactly these two.
        /// </summary>
        private static readonly string[] FuncionariosNovos =
        {
            Funcionario("0000000000001001", "012345678901", "JOSE DA SILVA SANTOS", "SIM"),
            Funcionario("0000000000001003", "034567890123", "PEDRO ALVES", "NAO"),
        };

        /// <summary>
        /// The trial always ends 45 days after the start. UltimaAcesso records the last access, and
        /// tests place both dates relative to DateTime.Now.
        /// </summary>
        private static void EscreverRegistro(DateTime inicio, DateTime ultimoAcesso)
        {
            File.WriteAllText(Ambiente.ArquivoRegistro, string.Format(CultureInfo.InvariantCulture,
                "[REGISTRO]\nDataIniAcesso={0:yyyy-MM-dd HH:mm:ss}\nDataFimTrial={1:yyyy-MM-dd HH:mm:ss}\nUltimaAcesso={2:yyyy-MM-dd HH:mm:ss}\n",
                inicio, inicio.AddDays(45), ultimoAcesso));
        }

        [Fact]
        public void AtualizarEquipamento_EnviaEmpresaConfiguracaoEFuncionarios_EGuardaABaseLocal()
        {
            using (var ambiente = new Ambiente())
            {
                EscreverArquivos(ambiente, FuncionariosNovos);
                Assert.Equal(0, Comunicador.Instance.AtualizarEquipamento());

                RelogioREP.Estado estado = ambiente.Relogio.Estado;
                Assert.Equal("NOVA EMPRESA SA", estado.RazaoSocial);
                // The daylight-saving dates 15/10 and 20/02 arrive as bytes 0x15 0x10 0x20 0x02,
                // with each day and month digit written as a hex digit.
                Assert.Equal(new byte[] { 0x15, 0x10, 0x20, 0x02 }, estado.Configuracoes[18]);
                // A full update sends no entry 19; that entry appears only in the readers-only run
                // below.
                Assert.False(estado.Configuracoes.ContainsKey(19));
                // MARIA is dropped and PEDRO added. The results are sorted so the check does not
                // depend on the clock's order.
                Assert.Equal(new[] { "012345678901:JOSE DA SILVA SANTOS", "034567890123:PEDRO ALVES" },
                    estado.Usuarios.Select(u => u.Pis + ":" + u.Nome).OrderBy(t => t));
                // JOSE keeps both fingerprints from EstadoPadrao because his PIS did not change.
                Assert.Equal(2, estado.LocalizarUsuario("012345678901").Digitais.Count);

                string baseLocal = File.ReadAllText(ambiente.Arquivo(Ambiente.Serie + ".xml"));
                Assert.Contains("012345678901", baseLocal);
                // The local base holds only the employees just sent, not the ones the update
                // removed.
                Assert.DoesNotContain("023456789012", baseLocal);

                // The first check started the 45-day trial.
                IniFile registro = new IniFile(Ambiente.ArquivoRegistro);
                DateTime inicio = DateTime.ParseExact(registro.IniReadValue("REGISTRO", "DataIniAcesso", ""), "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Assert.Equal(inicio.AddDays(45).ToString("yyyy-MM-dd HH:mm:ss"), registro.IniReadValue("REGISTRO", "DataFimTrial", ""));
            }
        }

        [Fact]
        public void AtualizarEquipamento_ComLinhaInvalidaNoArquivoDeFuncionarios_NaoMexeNosFuncionarios()
        {
            using (var ambiente = new Ambiente())
            {
                // The second line's unpadded name makes the employee file invalid. The employer is
                // still updated, but the employees stay as in EstadoPadrao.
                EscreverArquivos(ambiente, FuncionariosNovos[0], "0000000000001003;034567890123;NOME CURTO;NAO");
                Assert.Equal(0, Comunicador.Instance.AtualizarEquipamento());
                Assert.Equal("NOVA EMPRESA SA", ambiente.Relogio.Estado.RazaoSocial);
                Assert.Equal(new[] { "JOSE DA SILVA", "MARIA SOUZA" }, ambiente.Relogio.Estado.Usuarios.Select(u => u.Nome));

                // An empty employer file is invalid too, and the rest of the update goes on.
                ambiente.Escrever("Empresa.prv", "");
                ambiente.Escrever("Funcionarios.prv", string.Join("\r\n", FuncionariosNovos) + "\r\n");
                Assert.Equal(0, Comunicador.Instance.AtualizarEquipamento());
                Assert.Equal("NOVA EMPRESA SA", ambiente.Relogio.Estado.RazaoSocial);
                Assert.Equal(new[] { "JOSE DA SILVA SANTOS", "PEDRO ALVES" }, ambiente.Relogio.Estado.Usuarios.Select(u => u.Nome).OrderBy(n => n));
            }
        }

        [Fact]
        public void CarregaArquivoPRV_LinhaCurtaNaoHerdaCamposDaAnterior_EFechaOArquivo()
        {
            using (var ambiente = new Ambiente())
            {
                // The second line holds only a badge. Its row must come out with an empty Pis and
                // "NAO" instead of values left over from JOSE's row.
                ambiente.Escrever("Funcionarios.prv", FuncionariosNovos[0] + "\r\n0000000000001003\r\n");
                DataSet dados = new DataSet();
                FuncionarioXML funcionarios = new FuncionarioXML();
                funcionarios.MontaXMLPadrao(dados);
                Assert.Equal(0, funcionarios.CarregaArquivoPRV(dados, ambiente.Arquivo("Funcionarios.prv")));
                Assert.Equal(new[] { "012345678901;SIM", ";NAO" },
                    dados.Tables[0].Rows.Cast<DataRow>().Select(r => r["Pis"] + ";" + r["UtilizaLeitorBio"]));
                // Rewriting the file after parsing checks that CarregaArquivoPRV released it; on
                // Windows, a handle left open without write sharing makes this write throw.
                ambiente.Escrever("Funcionarios.prv", "");
            }
        }

        [Fact]
        public void AtualizarEquipamento_SoLeitores_EnviaApenasAConfiguracaoDosLeitores()
        {
            using (var ambiente = new Ambiente())
            {
                EscreverArquivos(ambiente, FuncionariosNovos);
                Assert.Equal(0, Comunicador.Instance.AtualizarEquipamento(true));

                RelogioREP.Estado estado = ambiente.Relogio.Estado;
                // Keyboard on, free scan off, code WI, mask D03..D14.
                Assert.Equal(new byte[] { 1, 0, 1, 0xD2, 0xD3, 0xD4, 0xD5, 0xD6, 0xD7, 0xD8, 0xD9, 0xDA, 0xDB, 0xDC, 0xDD }, estado.Configuracoes[19]);
                Assert.Equal(new[] { 19 }, estado.Configuracoes.Keys.Select(k => (int)k));
                // A readers-only update leaves the employer and both default employees untouched.
                Assert.Equal("EMPRESA EXEMPLO LTDA", estado.RazaoSocial);
                Assert.Equal(2, estado.Usuarios.Count);
            }
        }

        [Fact]
        public void AtualizarEquipamento_ModoUSB_GravaOScriptNoPenDrive()
        {
            using (var ambiente = new Ambiente(ajustar: p => p.ModoUSB = true))
            {
                EscreverArquivos(ambiente, FuncionariosNovos[1], FuncionariosNovos[0]);
                // The fixture folder, with a trailing backslash, acts as the pen drive that
                // receives Serie + ".upd".
                AtualizaEquipamento atualizacao = new AtualizaEquipamento(false, false) { UnidadePenDrive = ambiente.Pasta + "\\" };
                Assert.Equal(0, atualizacao.Executar(false, true));

                byte[] script = File.ReadAllBytes(ambiente.Arquivo(Ambiente.Serie + ".upd"));
                Assert.EndsWith(Ambiente.Serie, System.Text.Encoding.ASCII.GetString(script, 0, 32));
                List<byte> comandos = new List<byte>();
                List<string> pis = new List<string>();
                // As read here, the script has a 32-byte header ending in the serial, then records
                // of a 123 byte, a command byte, a little-endian length, that many payload bytes
                // and 2 more. A length of 10 therefore moves to the next record 16 bytes on.
                for (int i = 32; i < script.Length; i += script[i + 2] + script[i + 3] * 256 + 6)
                {
                    Assert.Equal(123, script[i]);
                    comandos.Add(script[i + 1]);
                    if (script[i + 1] == 32)
                        pis.Add(BitConverter.ToString(script, i + 4, 6).Replace("-", ""));
                }
                Assert.Equal(new byte[] { 4, 18, 32, 32 }, comandos);
                // The file listed PEDRO before JOSE, but the script carries JOSE's PIS first.
                Assert.Equal(new[] { "012345678901", "034567890123" }, pis);
                Assert.Equal(2, ambiente.Relogio.Estado.Usuarios.Count);
            }
        }

        [Fact]
        public void AtualizarEquipamento_PeriodoDeTesteVencido_EhRecusado()
        {
            using (var ambiente = new Ambiente())
            {
                EscreverArquivos(ambiente, FuncionariosNovos);
                // Starting 46 days ago puts the trial's end one day in the past.
                EscreverRegistro(DateTime.Now.AddDays(-46), DateTime.Now.AddDays(-1));
                Assert.Equal(RetornoDefs.ERRO_REGISTROEXPIRADO, Comunicador.Instance.AtualizarEquipamento());

                // Another folder for the local base does not start a new trial.
                Directory.CreateDirectory(ambiente.Arquivo("outra-base"));
                // Only the local base folder changes; the registration file stays where it is, so
                // the expired record still applies.
                Comunicador.Instance.Configuracoes.CaminhoBaseDados = ambiente.Arquivo("outra-base");
                Assert.Equal(RetornoDefs.ERRO_REGISTROEXPIRADO, Comunicador.Instance.AtualizarEquipamento());
                Assert.Equal("EMPRESA EXEMPLO LTDA", ambiente.Relogio.Estado.RazaoSocial);
                Assert.Equal(2, ambiente.Relogio.Estado.Usuarios.Count);
            }
        }

        [Fact]
        public void AtualizarEquipamento_DataDoComputadorAtrasada_ContaComoVencido()
        {
            using (var ambiente = new Ambiente())
            {
                EscreverArquivos(ambiente, FuncionariosNovos);
                // The last recorded access is one day ahead of the computer's date, so the call is
                // refused even though 43 trial days remain.
                EscreverRegistro(DateTime.Now.AddDays(-2), DateTime.Now.AddDays(1));
                Assert.Equal(RetornoDefs.ERRO_REGISTROEXPIRADO, Comunicador.Instance.AtualizarEquipamento());

                // With a start 44 days ago and the last access yesterday, one trial day is left
                // and the update is accepted.
                EscreverRegistro(DateTime.Now.AddDays(-44), DateTime.Now.AddDays(-1));
                Assert.Equal(0, Comunicador.Instance.AtualizarEquipamento());
            }
        }

        [Fact]
        public void RegistrarEquipamento_SemRespostaDoServidorDeRegistro_Recusa()
        {
            using (new Ambiente())
            {
                // The fixture runs no registration server, so registration fails with
                // ERRO_REG_LERINFO and the data stays unregistered.
                ValidarRegistro validar = new ValidarRegistro();
                validar.DadosRegistro.NumeroREP = Ambiente.Serie;
                validar.DadosRegistro.TipoIdentificador = 1;
                validar.DadosRegistro.CPFCNPJ = "11222333000181";
                Assert.Equal(RetornoDefs.ERRO_REG_LERINFO, validar.RegistrarEquipamento("ABCDEF123456"));
                Assert.False(validar.DadosRegistro.Registrado);
            }
        }
    }
}
