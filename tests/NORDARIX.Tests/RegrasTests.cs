using System;
using System.IO;
using NORDARIX.AFDFile;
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
            Assert.Equal("padrao", ini.IniReadValue("LOG", "Pasta", "padrao"));

            ini.IniWriteValue("LOG", "Pasta", "c:\\logs");
            ini.IniWriteValue("LOG", "TamMaximo", 7);
            ini.IniWriteValue("DEBUG", "Ativo", true);
            ini.IniWriteValue("log", "pasta", "d:\\logs");

            Assert.Equal("d:\\logs", ini.IniReadValue("Log", "PASTA", ""));
            Assert.Equal(7, ini.IniReadValue("LOG", "TamMaximo", 5));
            Assert.True(ini.IniReadValue("DEBUG", "Ativo", false));
            Assert.Equal(5, ini.IniReadValue("DEBUG", "TamMaximo", 5));
            Assert.Equal(new[] { "[LOG]", "Pasta=d:\\logs", "TamMaximo=7", "[DEBUG]", "Ativo=1" }, File.ReadAllLines(arquivo));

            File.WriteAllText(arquivo, "[BASE]\n BaseDados = /dados \nAtivo=abc\n");
            Assert.Equal("/dados", ini.IniReadValue("base", "basedados", ""));
            Assert.Equal(3, ini.IniReadValue("BASE", "Ativo", 3));
            Assert.False(ini.IniReadValue("BASE", "Ativo", true));
        }

        [Fact]
        public void Pacote_QuadroLevaDadosTagCrcEDelimitadores()
        {
            Pacote pacote = new Pacote { Comando = 6 };
            pacote.TamDados = 2;
            pacote.Dados[0] = 0x12;
            pacote.Dados[1] = 0x34;
            pacote.TamDados = 300;
            pacote.Tag[0] = 0xAA;

            Assert.Equal(300, pacote.Dados.Length);
            Assert.Equal(0x12, pacote.Dados[0]);
            Assert.Equal((byte)(6 ^ 44 ^ 1 ^ 0x12 ^ 0x34), pacote.GetCRC());

            byte[] quadro = pacote.GetBufferPacote();
            Assert.Equal(4 + 300 + 128 + 2, quadro.Length);
            Assert.Equal(new byte[] { 123, 6, 44, 1, 0x12, 0x34 }, new ArraySegment<byte>(quadro, 0, 6));
            Assert.Equal(0xAA, quadro[4 + 300]);
            Assert.Equal(pacote.GetCRC(), quadro[quadro.Length - 2]);
            Assert.Equal(125, quadro[quadro.Length - 1]);
        }

        [Fact]
        public void PacoteResposta_LeQuadroDoRelogioEValidaOCrc()
        {
            byte[] quadro = { 123, 5, 2, 0, 0x34, 0x12, 125, (byte)(5 ^ 2 ^ 0x34 ^ 0x12) };
            PacoteResposta resposta = new PacoteResposta();
            foreach (byte b in quadro)
                resposta.TratarDadoRecebido(b);
            Assert.True(resposta.PacoteRecebido);
            Assert.True(resposta.ValidarCRC());
            Assert.Equal(0x1234, resposta.GetDadosReader().ReadInt16());

            quadro[4] = 0x35;
            resposta = new PacoteResposta();
            foreach (byte b in quadro)
                resposta.TratarDadoRecebido(b);
            Assert.False(resposta.ValidarCRC());
        }
    }
}
