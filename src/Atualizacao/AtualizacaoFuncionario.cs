/*
 * Validates a fixed-width, semicolon-separated employee file and keeps the accepted lines.
 * ValidarArquivo reads the file line by line and checks each line's length and field count. It
 * then passes the four fields in order to the badge, PIS, name and SIM/NAO validators. A validator
 * that rejects a field logs the reason through Comunicador's log and returns false, and the whole
 * file fails at once. Passing lines, with the name rewritten character by character, go into
 * linhasArquivo. After reading, the stored lines are sorted by badge and then by PIS, and two
 * neighbours with the same value reject the file.
 */
using NORDARIX.Defs;
using NORDARIX.Exceptions;
using NORDARIX.Modelo;
using NORDARIX.Operacoes;
using NORDARIX.Utilitarios;


using System;
using System.Linq;
using System.Text;

using System.IO;
namespace NORDARIX.Atualizacao
{
    class AtualizacaoFuncionario
    {
        /// <summary>
        /// Accepts exactly 16 characters that Int64.TryParse can read. Sixteen digits always fit in
        /// a long, so the second check only fails for text that is not a number.
        /// </summary>
        bool ValidarCracha(string valorLido, int linhaArquivo)
        {
            if (valorLido.Length != 16)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("A linha {0} do arquivo {1} esta inválida: Motivo: {2}. ", linhaArquivo, arquivo, "O crachá não possui 16 caracteres"));
                return false;
            }
            long valorNumerico;
            if (!Int64.TryParse(valorLido, out valorNumerico))
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("A linha {0} do arquivo {1} esta inválida: Motivo: {2}. ", linhaArquivo, arquivo, "O crachá não é um inteiro válido"));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Requires exactly 52 characters and builds novoValorAtual by appending
        /// Util.GetLowASCIIValidChar's result for each input character in turn. On a length error
        /// novoValorAtual stays empty.
        /// </summary>
        bool ValidarNome(string valorLido, int linhaArquivo, out string novoValorAtual) {
            string novoText = "";
            novoValorAtual = "";
            if (valorLido.Length != 52) {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("A linha {0} do arquivo {1} esta inválida: Motivo: {2}. ", linhaArquivo, arquivo, "O nome não possui 52 caracteres"));
                return false;
            }

            for (int idxText = 0; idxText < valorLido.Length; idxText++) {
                novoText += Util.GetLowASCIIValidChar(valorLido[idxText]);
            }
            novoValorAtual = novoText;
            return true;
        }

        /// <summary>
        /// Length is checked first, so "SIMX" fails before any text comparison, and both failures
        /// log the same message. Matching ignores case, so "sim" and "Nao" pass.
        /// </summary>
        bool ValidarCampoBooleano(string valorLido, int linhaArquivo)
        {
            if (valorLido.Length != 3)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("A linha {0} do arquivo {1} esta inválida: Motivo: {2}. ", linhaArquivo, arquivo, "O valor do campo deve ser SIM ou NAO"));
                return false;
            }
            if (valorLido.Equals("SIM", StringComparison.CurrentCultureIgnoreCase) || valorLido.Equals("NAO", StringComparison.CurrentCultureIgnoreCase))
                return true;
            Comunicador.Instance.LogEventos.AdicionarErro(String.Format("A linha {0} do arquivo {1} esta inválida: Motivo: {2}. ", linhaArquivo, arquivo, "O valor do campo deve ser SIM ou NAO"));
            return false;
        }

        /// <summary>
        /// ValidarArquivo sets this before checking any field, so the validators' messages name the
        /// file being read.
        /// </summary>
        String arquivo = "";
        
        /// <summary>
        /// Returns true only if every line passes and no badge or PIS repeats; each failure logs
        /// one error and returns false immediately. The finally block closes the reader on every
        /// return path, including the early ones.
        /// </summary>
        internal bool ValidarArquivo(string arquivo)
        {
            StreamReader readerStream;
            string linha = "";
            string novoValorNome = "";
            int linhaArquivo = 0;
            this.arquivo = arquivo;
            // Reads in code page 1252, the encoding the employee list export writes.
            readerStream = new StreamReader(arquivo, Encoding.GetEncoding(1252));

            try
            {
                while (!readerStream.EndOfStream)
                {
                    linha = readerStream.ReadLine();

                    // ReadLine drops the line ending, so 86 counts content only: a 16-character
                    // badge, 12-character PIS, 52-character name, 3-character SIM/NAO and 3
                    // separators.
                    if (linha.Length != 86)
                    { 
                        Comunicador.Instance.LogEventos.AdicionarErro(String.Format("A linha {0} do arquivo {1} esta com o tamanho inválido. ", linhaArquivo, arquivo));
                        return false;
                    }
                    
                    // A semicolon inside the name adds a field, so such a line fails the count
                    // check below.
                    string[] campos = linha.Split(';');
                    if (campos.Length != 4)
                    {
                        Comunicador.Instance.LogEventos.AdicionarErro(String.Format("A linha {0} do arquivo {1} esta inválida: Motivo: {2}. ", linhaArquivo, arquivo, "Número de campos incorreto"));
                        return false;
                    }

                    for (int i = 0; i < campos.Length; i++)
                    {
                        switch (i)
                        {
                            case 0:  //cracha
                                if (!ValidarCracha(campos[i], linhaArquivo))
                                    return false;
                                break;
                            case 1:  //PIS
                                if (!ValidarPIS(campos[i], linhaArquivo))
                                    return false;
                                break;
                            case 2: //Nome
                                if (!ValidarNome(campos[i], linhaArquivo, out novoValorNome))
                                    return false;
                                // Stores the line with the converted name in place of the raw one,
                                // so linhasArquivo holds the rewritten text.
                                linha = linha.Replace(campos[i], novoValorNome);
                                break;
                            case 3:  //UltizaLeitorBio
                                if (!ValidarCampoBooleano(campos[i], linhaArquivo))
                                    return false;
                                break;
                        }
                    }
                    //adiciona a linha
                    if (linhasArquivo.AdicionaLinha(linha) == -1)
                    {
                        // A -1 from AdicionaLinha means the store is full. This is logged as
                        // information, not as an error, and reading stops; the lines already kept
                        // still go through the duplicate checks below.
                        Comunicador.Instance.LogEventos.AdicionarInformacao(String.Format("A capacidade máxima do arquivo {0} foi atingida e as linhas excedentes serão descartadas. ", arquivo));
                        break;
                    }
                    linhaArquivo++;
                }


                // With no stored line this is only logged; both loops below then run zero times
                // and the method returns true.
                if (linhasArquivo.Count() == 0)
                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("Não existe registro válido no arquivo {0}. ", arquivo));

                //Passo 2: ordenar por cracha e veriricar se não há cracha repetido
                linhasArquivo.OrdenacaoCracha();
                long valorAnterior;
                long valorAtual;
                for (int i = 0; i < linhasArquivo.Count() - 1; i++)
                {
                    // After the sort, each pair of neighbours is compared on characters 4 to 15 of
                    // the badge, its last 12 digits. For example, "0000123456789012" and
                    // "9999123456789012" both give 123456789012 and count as the same badge.
                    valorAnterior = long.Parse(linhasArquivo[i].ValorLidoArquivo.Substring(4, 12));
                    valorAtual = long.Parse(linhasArquivo[i + 1].ValorLidoArquivo.Substring(4, 12));
                    // Object.Equals on two boxed longs compares their values.
                    if (Object.Equals(valorAnterior,valorAtual))
                    {
                        Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo {0} esta inválido: Motivo: O cracha {1} esta repetido. ", arquivo, linhasArquivo[i].ValorLidoArquivo.Substring(0, 16)));
                        return false;
                    }
                }

                //Passo 3: ordenar por PIS e veriricar se não há pis repetido
                linhasArquivo.OrdenacaoPIS();
                for (int i = 0; i < linhasArquivo.Count() - 1; i++)
                {
                    // The PIS sits at positions 17 to 28, after the 16-character badge and its
                    // separator.
                    valorAnterior = long.Parse(linhasArquivo[i].ValorLidoArquivo.Substring(17, 12));
                    valorAtual = long.Parse(linhasArquivo[i + 1].ValorLidoArquivo.Substring(17, 12));
                    if (Object.Equals(valorAnterior, valorAtual))
                    {
                        Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo {0} esta inválido: Motivo: O pis {1} esta repetido. ", arquivo, linhasArquivo[i].ValorLidoArquivo.Substring(17, 12)));
                        return false;
                    }
                }

                return true;


            }
            finally
            {
                readerStream.Close();
                readerStream = null;
            }
        }

        /// <summary>
        /// Runs the same two checks as ValidarCracha with a 12-character length: "12345678901"
        /// fails on length and "1234567890AB" fails on parsing.
        /// </summary>
        bool ValidarPIS(string valorLido, int linhaArquivo)
        {
            if (valorLido.Length != 12)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("A linha {0} do arquivo {1} esta inválida: Motivo: {2}. ", linhaArquivo, arquivo, "O PIS não possui 12 caracteres"));
                return false;
            }
            long valorNumerico;
            if (!Int64.TryParse(valorLido, out valorNumerico))
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("A linha {0} do arquivo {1} esta inválida: Motivo: {2}. ", linhaArquivo, arquivo, "O PIS não é um inteiro válido"));
                return false;
            }
            return true;
        }

        private bool PISValido(string pis)
        {
            int[] pesos = new int[] { 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            if (pis.Trim().Length == 0)
                return false;
            pis = pis.Trim();
            pis = pis.Replace("-", "").Replace(".", "").PadLeft(11, '0');
            int soma = 0;
            for (int i = 0; i < 10; i++)
                soma += int.Parse(pis[i].ToString()) * pesos[i];
            int resto = soma % 11;
            if (resto < 2)
                resto = 0;
            else
                resto = 11 - resto;
            return pis.EndsWith(resto.ToString());
        }
        /// <summary>
        /// Lines accepted by ValidarArquivo accumulate here. Nothing in this class empties it, so
        /// each call on the same instance adds to what earlier calls stored.
        /// </summary>
        LinhasArquivo linhasArquivo = new LinhasArquivo(3000,86);
    }
}
