/*
 * Checks the life cycle of the Comunicador singleton: the ini and log it creates on start, and the
 * refusal of operations outside an Inicializar/Finalizar pair. It also tests the splitting of
 * concatenated templates and the web mode, which writes results to saida.prv. Each test runs
 * inside an Ambiente that has already initialized Comunicador.Instance with its Parametros, so
 * calls that need a fresh start first call Finalizar.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using NORDARIX.Defs;
using Xunit;

namespace NORDARIX.Tests
{
    public class ComunicadorTests
    {
        [Fact]
        public void Inicializar_CriaOIniAoLadoDaDllEAbreOLog()
        {
            string ini = Path.Combine(Path.GetDirectoryName(typeof(Comunicador).Assembly.Location), "Comunicador.ini");
            // Deleting the ini first proves that starting Ambiente writes it again next to the
            // assembly, with a default log size of 5.
            File.Delete(ini);
            using (var ambiente = new Ambiente())
            {
                Assert.True(File.Exists(ini));
                Assert.Equal(5, new IniFile(ini).IniReadValue("LOG", "TamMaximo", 0));
                Assert.True(File.Exists(ambiente.Arquivo("ComunicadorREP3.log")));
            }
        }

        [Fact]
        public void Operacao_AntesDeInicializarOuDepoisDeFinalizar_EhRecusada_ESegundoInicioTambem()
        {
            using (var ambiente = new Ambiente())
            {
                // Ambiente has already initialized the shared instance, so a second Inicializar is
                // refused.
                Assert.Equal(ErroDefs.ERR_REP_JA_INICIADO, Comunicador.Instance.Inicializar(ambiente.Parametros));
                Comunicador.Instance.Finalizar();
                // After Finalizar, each of the three operations tried returns
                // ERR_REP_NAO_INICIADO.
                Assert.Equal(ErroDefs.ERR_REP_NAO_INICIADO, Comunicador.Instance.ObterDataHoraREP());
                Assert.Equal(ErroDefs.ERR_REP_NAO_INICIADO, Comunicador.Instance.Coletar());
                string chave;
                Assert.Equal(ErroDefs.ERR_REP_NAO_INICIADO, Comunicador.Instance.ObterChavePublica(out chave));
            }
        }

        [Fact]
        public void ConverterParaTemplateIndividual_SeparaEmTemplatesDe499Bytes()
        {
            // 998 bytes are exactly two 499-byte templates, and the fixed seed gives the same data
            // on every run.
            byte[] dois = new byte[998];
            new Random(5).NextBytes(dois);
            string[] templates;

            Assert.Equal(0, Comunicador.Instance.ConverterParaTemplateIndividual(Convert.ToBase64String(dois), out templates));
            Assert.Equal(2, templates.Length);
            Assert.Equal(Convert.ToBase64String(dois, 499, 499), templates[1]);

            // 1000 bytes is not a multiple of 499, so the input is refused with 22532 and
            // templates is an empty array. Text that isn't Base64 fails the same way.
            Assert.Equal(22532, Comunicador.Instance.ConverterParaTemplateIndividual(Convert.ToBase64String(new byte[1000]), out templates));
            Assert.Empty(templates);
            Assert.Equal(22532, Comunicador.Instance.ConverterParaTemplateIndividual("não é base64", out templates));
            Assert.Empty(templates);
        }

        /// <summary>
        /// Under Mono only a web folder whose full path has at most three characters passes
        /// Exportacao.init (it asks for Windows ACLs otherwise).
        /// </summary>
        [Fact]
        public void ModoWeb_GravaTextosProgressoERetornoEmSaidaPrv()
        {
            // /w is three characters long, within the limit given above. A saida.prv left by an
            // earlier run is deleted so that the asserts see only this run's output.
            Directory.CreateDirectory("/w");
            File.Delete("/w/saida.prv");
            using (new Ambiente(ajustar: p => { p.ModoWeb = true; p.CaminhoWeb = "/w"; }))
            {
                Assert.Equal(0, Comunicador.Instance.ObterAutonomiaBobina());
                // The file is UTF-16 and holds the return code, the progress, the clock's serial
                // and numbered information messages as tagged entries.
                string saida = File.ReadAllText("/w/saida.prv", Encoding.Unicode);
                Assert.Contains("RET;0", saida);
                Assert.Contains("PGR;100", saida);
                Assert.Contains("NDS;" + Ambiente.Serie, saida);
                Assert.Contains("INF;4393;Autonomia de comprovantes: 1000", saida);
                Assert.Contains("INF;4396;Tamanho médio do comprovante:", saida);
            }
        }

        [Fact]
        public void ModoWeb_ComPastaInvalida_NaoInicia()
        {
            using (var ambiente = new Ambiente())
            {
                // A communicator that its caller built checks its own parameters, not those of
                // the shared one.
                ComunicadorParams web = new ComunicadorParams { CaminhoLog = ambiente.Pasta, ModoWeb = true, CaminhoWeb = ambiente.Arquivo("nao-existe") };
                Assert.Equal(ErroDefs.ERR_DIR_WEB_INVALIDO, new Comunicador().Inicializar(web));

                // The shared instance, finalized and started again with the same missing folder,
                // fails too and stays uninitialized, as ObterDataHoraREP shows.
                Comunicador.Instance.Finalizar();
                ambiente.Parametros.ModoWeb = true;
                ambiente.Parametros.CaminhoWeb = ambiente.Arquivo("nao-existe");
                Assert.Equal(ErroDefs.ERR_DIR_WEB_INVALIDO, Comunicador.Instance.Inicializar(ambiente.Parametros));
                Assert.Equal(ErroDefs.ERR_REP_NAO_INICIADO, Comunicador.Instance.ObterDataHoraREP());
            }
        }
    }
}
