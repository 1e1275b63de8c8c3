using System;
using System.IO;
using System.Text;
using NORDARIX;
using RelogioREP;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NORDARIX.Tests
{
    /// <summary>
    /// A clock stand-in on a free port of 127.0.0.1 and a started Comunicador.Instance pointed at
    /// it, with its own folder for logs, files and the local base.
    /// </summary>
    public sealed class Ambiente : IDisposable
    {
        public const string Serie = "00004004330001234";
        public const string Senha = "123456";
        public const string Cpf = "11144477735";

        /// <summary>
        /// A seeded Random gives the same bytes for the same seed, so each fingerprint is the same
        /// on every run; for example, Digital(1) always yields the same 668-character Base64 string
        /// (500 bytes, 167 groups of 4 characters).
        /// </summary>
        public static string Digital(int semente)
        {
            byte[] registro = new byte[500];
            new Random(semente).NextBytes(registro);
            return Convert.ToBase64String(registro);
        }

        /// <summary>
        /// The default clock content: one employer, two employees, where only the first has
        /// fingerprints (seeds 1 and 2), a responsible CPF with a fingerprint (seed 3), three
        /// punches and a BOBINA line.
        /// </summary>
        public static readonly string EstadoPadrao =
            "SERIE=" + Serie + "\n" +
            "SENHA=" + Senha + "\n" +
            "EMPREGADOR=1;11222333000181;000000000000;EMPRESA EXEMPLO LTDA;RUA DAS FLORES 100\n" +
            "FUNCIONARIO=000000001001;012345678901;JOSE DA SILVA;SIM;" + Digital(1) + ";" + Digital(2) + "\n" +
            "FUNCIONARIO=000000001002;023456789012;MARIA SOUZA;NAO\n" +
            "RESPONSAVEL=" + Cpf + ";" + Digital(3) + "\n" +
            "MARCACAO=012345678901;01/12/2026 08:00\n" +
            "MARCACAO=012345678901;01/12/2026 12:01\n" +
            "MARCACAO=023456789012;02/12/2026 17:59\n" +
            "BOBINA=2800;100;980000\n";

        /// <summary>
        /// The clock's trial and key, in the library's folder.
        /// </summary>
        public static readonly string ArquivoRegistro =
            Path.Combine(Path.GetDirectoryName(typeof(Comunicador).Assembly.Location), Serie + ".ini");

        public Relogio Relogio { get; }
        public string Pasta { get; }
        public ComunicadorParams Parametros { get; }

        public Ambiente(string estado = null, Action<ComunicadorParams> ajustar = null)
        {
            // The "N" format gives 32 hex digits with no dashes, so every Ambiente gets its own
            // folder.
            Pasta = Path.Combine(Path.GetTempPath(), "nordarix-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Pasta);
            File.WriteAllText(Path.Combine(Pasta, "relogio.txt"), estado ?? EstadoPadrao);
            // The Relogio is built with port 0, and the port in use is read back from
            // Relogio.Porta only after Iniciar.
            Relogio = new Relogio(Estado.Carregar(Path.Combine(Pasta, "relogio.txt")), 0);
            Relogio.Iniciar();

            Parametros = new ComunicadorParams
            {
                NumeroSerie = Serie,
                SenhaDados = Senha,
                CPF = Cpf,
                EnderecoIP = "127.0.0.1",
                PortaComunicacao = Relogio.Porta.ToString(),
                CaminhoLog = Pasta,
                CaminhoArquivo = Pasta,
                CaminhoColeta = Pasta,
                ModoOculto = true,
            };
            // Runs after the defaults and before Inicializar, so a test can override any field,
            // for example ModoUSB = true.
            ajustar?.Invoke(Parametros);
            // The instance is shared by every test, so it is finalized before being initialized
            // with this fixture's parameters.
            Comunicador.Instance.Finalizar();
            Assert.Equal(0, Comunicador.Instance.Inicializar(Parametros));
            // Set after Inicializar, so the local base (Serie + ".xml") is written into this
            // fixture's folder.
            Comunicador.Instance.Configuracoes.CaminhoBaseDados = Pasta;
        }

        public string Arquivo(string nome)
        {
            return Path.Combine(Pasta, nome);
        }

        public void Escrever(string nome, string conteudo)
        {
            File.WriteAllText(Arquivo(nome), conteudo, Encoding.Default);
        }

        /// <summary>
        /// The communicator is finalized before the clock stops and before its log folder is
        /// deleted. The registration file is removed so the next test starts with no trial record.
        /// </summary>
        public void Dispose()
        {
            Comunicador.Instance.Finalizar();
            Relogio.Parar();
            Directory.Delete(Pasta, true);
            File.Delete(ArquivoRegistro);
        }
    }
}
