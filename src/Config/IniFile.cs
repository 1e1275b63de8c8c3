/*
 * Keeps key=value settings in bracketed sections of a text file, read and written with
 * Encoding.Default. Each read loads the whole file again and each write rewrites it whole, so
 * nothing is cached and outside edits show at the next call. The typed overloads go through the
 * string versions: numbers are parsed and written as text, and booleans are written as "1" and
 * "0". LocalizarChave finds a key for both reading and writing, and LocalizarFimSecao chooses
 * where a new key goes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NORDARIX
{
    /// <summary>
    /// Lê e grava um arquivo INI de texto. Seções e chaves não diferenciam maiúsculas; uma chave
    /// ausente devolve o valor padrão e a gravação cria o arquivo, a seção e a chave quando faltam.
    /// </summary>
    public class IniFile
    {
        private string caminho;

        public IniFile(string caminhoArquivo)
        {
            caminho = caminhoArquivo;
        }

        public string IniReadValue(string secao, string chave, string valorPadrao)
        {
            // A missing file reads as no lines, so the default is returned.
            string[] linhas = File.Exists(caminho) ? File.ReadAllLines(caminho, Encoding.Default) : new string[0];
            int indice = LocalizarChave(linhas, secao, chave);
            // The value is everything after the first '=', trimmed: "Senha = a=b " gives "a=b".
            return indice < 0 ? valorPadrao : linhas[indice].Substring(linhas[indice].IndexOf('=') + 1).Trim();
        }

        public int IniReadValue(string secao, string chave, int valorPadrao)
        {
            int valor;
            // An empty, non-numeric or out-of-range value returns the default.
            return Int32.TryParse(IniReadValue(secao, chave, ""), out valor) ? valor : valorPadrao;
        }

        public bool IniReadValue(string secao, string chave, bool valorPadrao)
        {
            string valor = IniReadValue(secao, chave, "");
            if (valor.Length == 0)
                return valorPadrao;
            // A present value other than "1" or "true" in any case, such as "0" or "yes", reads as
            // false, not as the default.
            return valor == "1" || valor.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public void IniWriteValue(string secao, string chave, string valor)
        {
            List<string> linhas = new List<string>(File.Exists(caminho) ? File.ReadAllLines(caminho, Encoding.Default) : new string[0]);
            int indice = LocalizarChave(linhas.ToArray(), secao, chave);
            if (indice >= 0)
            {
                // Keeps the original key text up to and including its first '=' and replaces the
                // rest, untrimmed: "Porta = 5151" with "6000" becomes "Porta =6000".
                linhas[indice] = linhas[indice].Substring(0, linhas[indice].IndexOf('=') + 1) + valor;
            }
            else
            {
                int fimSecao = LocalizarFimSecao(linhas, secao);
                if (fimSecao < 0)
                {
                    linhas.Add("[" + secao + "]");
                    // A missing section is appended at the end of the file, with the key inserted
                    // right after its header.
                    fimSecao = linhas.Count;
                }
                linhas.Insert(fimSecao, chave + "=" + valor);
            }
            File.WriteAllLines(caminho, linhas.ToArray(), Encoding.Default);
        }

        public void IniWriteValue(string secao, string chave, int valor)
        {
            IniWriteValue(secao, chave, valor.ToString());
        }

        public void IniWriteValue(string secao, string chave, bool valor)
        {
            IniWriteValue(secao, chave, valor ? "1" : "0");
        }

        private static bool EhSecao(string linha, string secao)
        {
            string texto = linha.Trim();
            return texto.StartsWith("[") && texto.EndsWith("]") &&
                texto.Substring(1, texto.Length - 2).Trim().Equals(secao, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Índice da linha "chave=valor" dentro da seção, ou -1.
        /// </summary>
        private static int LocalizarChave(string[] linhas, string secao, string chave)
        {
            bool naSecao = false;
            for (int i = 0; i < linhas.Length; i++)
            {
                string texto = linhas[i].Trim();
                // Any line starting with "[" switches the current section, and lines before the
                // first header belong to no section; the first matching key wins.
                if (texto.StartsWith("["))
                    naSecao = EhSecao(texto, secao);
                else if (naSecao && texto.IndexOf('=') > 0 &&
                    texto.Substring(0, texto.IndexOf('=')).Trim().Equals(chave, StringComparison.OrdinalIgnoreCase))
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Posição logo após a última linha não vazia da seção, ou -1 quando a seção não existe.
        /// </summary>
        private static int LocalizarFimSecao(List<string> linhas, string secao)
        {
            int fim = -1;
            for (int i = 0; i < linhas.Count; i++)
            {
                string texto = linhas[i].Trim();
                if (texto.StartsWith("["))
                {
                    // Once the section is found, the next header ends the search: for "[A]",
                    // "x=1", "", "[B]" the result is 2, so the new key lands after x=1.
                    if (fim >= 0)
                        break;
                    if (EhSecao(texto, secao))
                        fim = i + 1;
                }
                else if (fim >= 0 && texto.Length > 0)
                    fim = i + 1;
            }
            return fim;
        }
    }
}
