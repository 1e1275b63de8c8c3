/*
 * Unit checks of parts that need no clock: IniFile's reading and writing, and the request frame
 * that Pacote builds. They also cover the reply frame that PacoteResposta parses and validates by
 * CRC, and how Log recovers after its folder disappears. Each test makes its own temporary file or
 * folder.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using NORDARIX.AFDFile;
using NORDARIX.Exceptions;
using NORDARIX.LogEventos;
using NORDARIX.Modelo;
using NORDARIX.Protocolo;
using Xunit;

namespace NORDARIX.Tests
{
    public class RegrasTests
    {
        [Fact]
        public void IniFile_LeEGravaSecoesEChavesSemDiferenciarMaiusculas()
        {
            string arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ini");
            IniFile ini = new IniFile(arquivo);
            // A missing file or key returns the default passed in.
            Assert.Equal("padrao", ini.IniReadValue("LOG", "Pasta", "padrao"));

            ini.IniWriteValue("LOG", "Pasta", "c:\\logs");
            ini.IniWriteValue("LOG", "TamMaximo", 7);
            ini.IniWriteValue("DEBUG", "Ativo", true);
            // The lowercase section and key address the same entry and overwrite it, keeping the
            // case first written, as the file lines below show.
            ini.IniWriteValue("log", "pasta", "d:\\logs");

            Assert.Equal("d:\\logs", ini.IniReadValue("Log", "PASTA", ""));
            Assert.Equal(7, ini.IniReadValue("LOG", "TamMaximo", 5));
            // true is stored as 1 and read back as true.
            Assert.True(ini.IniReadValue("DEBUG", "Ativo", false));
            // A key found only in another section gives the default.
            Assert.Equal(5, ini.IniReadValue("DEBUG", "TamMaximo", 5));
            Assert.Equal(new[] { "[LOG]", "Pasta=d:\\logs", "TamMaximo=7", "[DEBUG]", "Ativo=1" }, File.ReadAllLines(arquivo));

            // Spaces around keys and values are trimmed on reading.
            File.WriteAllText(arquivo, "[BASE]\n BaseDados = /dados \nAtivo=abc\n");
            Assert.Equal("/dados", ini.IniReadValue("base", "basedados", ""));
            // A value that isn't a number gives the int default, but read as bool it gives false
            // even when the default is true.
            Assert.Equal(3, ini.IniReadValue("BASE", "Ativo", 3));
            Assert.False(ini.IniReadValue("BASE", "Ativo", true));
        }

        [Fact]
        public void Pacote_QuadroLevaDadosTagCrcEDelimitadores()
        {
            Pacote pacote = new Pacote { Comando = 6 };
            // Growing TamDados from 2 to 300 resizes Dados and keeps the bytes already set.
            pacote.TamDados = 2;
            pacote.Dados[0] = 0x12;
            pacote.Dados[1] = 0x34;
            pacote.TamDados = 300;
            pacote.Tag[0] = 0xAA;

            Assert.Equal(300, pacote.Dados.Length);
            Assert.Equal(0x12, pacote.Dados[0]);
            // The CRC XORs the command, the size as low byte 44 and high byte 1 (300 = 0x012C),
            // and the data, whose zero bytes change nothing; the tag set above is left out.
            Assert.Equal((byte)(6 ^ 44 ^ 1 ^ 0x12 ^ 0x34), pacote.GetCRC());

            byte[] quadro = pacote.GetBufferPacote();
            // The frame is a start byte, the command, two size bytes, the data, a 128-byte tag,
            // the CRC and an end byte: 4 + 300 + 128 + 2 = 434 bytes.
            Assert.Equal(4 + 300 + 128 + 2, quadro.Length);
            Assert.Equal(new byte[] { 123, 6, 44, 1, 0x12, 0x34 }, new ArraySegment<byte>(quadro, 0, 6));
            Assert.Equal(0xAA, quadro[4 + 300]);
            Assert.Equal(pacote.GetCRC(), quadro[quadro.Length - 2]);
            Assert.Equal(125, quadro[quadro.Length - 1]);
        }

        [Fact]
        public void PacoteResposta_LeQuadroDoRelogioEValidaOCrc()
        {
            // In a reply the CRC comes after the end byte 125, and it covers the command 5, the
            // size bytes 2 and 0, and both data bytes.
            byte[] quadro = { 123, 5, 2, 0, 0x34, 0x12, 125, (byte)(5 ^ 2 ^ 0x34 ^ 0x12) };
            PacoteResposta resposta = new PacoteResposta();
            foreach (byte b in quadro)
                resposta.TratarDadoRecebido(b);
            Assert.True(resposta.PacoteRecebido);
            Assert.True(resposta.ValidarCRC());
            // The two data bytes are read little-endian: 0x34 then 0x12 give 0x1234.
            Assert.Equal(0x1234, resposta.GetDadosReader().ReadInt16());

            // Changing a data byte after the CRC was computed still lets the frame parse, but
            // validation fails.
            quadro[4] = 0x35;
            resposta = new PacoteResposta();
            foreach (byte b in quadro)
                resposta.TratarDadoRecebido(b);
            Assert.False(resposta.ValidarCRC());

            // getEmpregador refuses null data with its own exception type.
            Assert.Throws<PacoteDadosInvalidosException>(() => FactoryModelo.getEmpregador(null));
        }

        [Fact]
        public void Log_NomeiaQuemRegistraAExcecao_EVoltaAGravarDepoisDeUmaFalha()
        {
            string pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string arquivo = Path.Combine(pasta, "teste.log");
            Directory.CreateDirectory(pasta);
            Log log = new Log();
            log.ConfigurarLog(arquivo, 5);
            // The entry records the name of the calling function, here this test method's own
            // name.
            log.AdicionarExcecao("Falha de teste", new InvalidOperationException());
            ArrayList linhas = new ArrayList();
            log.RetornarConteudoArquivo(linhas);
            Assert.Contains("Função: Log_NomeiaQuemRegistraAExcecao_EVoltaAGravarDepoisDeUmaFalha ", linhas.Cast<string>());

            // Reading fails while the folder is gone; once it is back, another thread logs again.
            Directory.Delete(pasta, true);
            Assert.Throws<LogException>(() => log.RetornarConteudoArquivo(linhas));
            Directory.CreateDirectory(pasta);
            Exception erro = null;
            Thread escrita = new Thread(() =>
            {
                try { log.AdicionarInformacao("Log de volta"); }
                catch (Exception e) { erro = e; }
            }) { IsBackground = true };
            escrita.Start();
            // The write runs on a background thread joined with a 5-second timeout, so a write
            // that blocked would fail the test instead of hanging it.
            Assert.True(escrita.Join(5000));
            Assert.Null(erro);
            // The log file is written in UTF-16.
            Assert.Contains("INFO - Log de volta", File.ReadAllText(arquivo, Encoding.Unicode));
            Directory.Delete(pasta, true);
        }
    }
}
