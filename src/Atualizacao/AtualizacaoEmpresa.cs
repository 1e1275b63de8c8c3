/*
 * Checks a company file before it is used: only its first line is read, and it must have a fixed
 * length, exactly five semicolon-separated fields, an identifier type of 1 or 2, a CPF or CNPJ
 * that passes the checks in Utilitarios.Util, and a CEI that is either valid or all zeros. Each
 * failure is logged through Comunicador.Instance.LogEventos with the file name, and the method
 * returns false at the first rule that fails.
 */
using System;
using System.Text;
using NORDARIX.Defs;
using System.IO;

namespace NORDARIX.Atualizacao
{
    class AtualizacaoEmpresa
    {
        private const int TAMANHO_MAXIMO_LINHA = 281;
        private const int TOTAL_CAMPOS_LINHA = 5;
        /// <summary>
        /// Keeps the last line read after the call returns; each call overwrites it.
        /// </summary>
        string linhaArquivo = "";

        internal bool ValidarArquivo(string arquivo)
        {
            bool temCPF = false;
            // Only the first line is checked. A file with no lines gives a null line, which is
            // invalid.
            StreamReader sr = new StreamReader(arquivo, Encoding.Default);
            try
            {
                //Linha da empresa
                linhaArquivo = sr.ReadLine();
                // The length is checked on the whole line, separators included, before it is
                // split.
                if (linhaArquivo == null || linhaArquivo.Length != TAMANHO_MAXIMO_LINHA)
                {
                    Comunicador.Instance.LogEventos.AdicionarErro(string.Format("A linha {0} do arquivo {1} esta com o tamanho inválido. ", linhaArquivo, arquivo));
                    return false;
                }

                //Validar tipo de identificador
                string[] campos = linhaArquivo.Split(new char[] { ';' });
                if (campos.Length != TOTAL_CAMPOS_LINHA)
                {
                    Comunicador.Instance.LogEventos.AdicionarErro(string.Format("A linha {0} do arquivo {1} esta inválida: Motivo: {2}. ", linhaArquivo, arquivo, "Número de campos incorreto"));
                    return false;
                }
                // Fields are visited in order, so field 0 sets temCPF before field 1 is checked;
                // fields 3 and 4 have no case and are accepted as they are.
                for (int i = 0; i < campos.Length; i++)
                {
                    switch (i)
                    {
                        case 0:
                            if ((!campos[i].Equals("1")) && (!campos[i].Equals("2")))
                            {
                                Comunicador.Instance.LogEventos.AdicionarErro(string.Format("O arquivo de empresa {0} esta inválido. Campo: {1} Motivo: {2}", arquivo, "TipoIdentificador", "O valor deve ser 1 ou 2."));
                                return false;
                            }
                            // Type 2 makes the next field a CPF; type 1 makes it a CNPJ.
                            temCPF = (campos[i].Equals("2"));
                            break;
                        case 1:
                            if (temCPF)
                            {
                                string cpf = campos[i];
                                // A 14-character CPF field keeps the 11 characters from index 3
                                // on, its last 11, so it has the length of a bare CPF; other
                                // lengths go to the check unchanged.
                                if ((cpf != null) && (cpf.Length == 14))
                                {
                                    cpf = cpf.Substring(3, 11);
                                }
                                if (!Utilitarios.Util.CPFValido(cpf))
                                {
                                    Comunicador.Instance.LogEventos.AdicionarErro(string.Format("O arquivo de empresa {0} esta inválido. Campo: {1} Motivo: {2}", arquivo, "CPF", "Esta inválido."));
                                    return false;
                                }
                            }
                            else
                            {
                                if (!Utilitarios.Util.CNPJValido(campos[i]))
                                {
                                    Comunicador.Instance.LogEventos.AdicionarErro(string.Format("O arquivo de empresa {0} esta inválido. Campo: {1} Motivo: {2}", arquivo, "CNPJ", "Esta inválido."));
                                    return false;
                                }
                            }
                            break;
                        case 2:
                            // Twelve zeros mark an empty CEI and skip the check.
                            if ((campos[i] != null) && (!campos[i].Equals("000000000000")) && (!Utilitarios.Util.CEIValido(campos[i])))
                            {
                                Comunicador.Instance.LogEventos.AdicionarErro(string.Format("O arquivo de empresa {0} esta inválido. Campo: {1} Motivo: {2}", arquivo, "CEI", "Esta inválido."));
                                return false;
                            }
                            break;
                    }
                }
                return true;
            }
            finally
            {
                sr.Close();
                sr = null;
                }
        }
    }
}
