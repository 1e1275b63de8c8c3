using System;
using NORDARIX.LogEventos;
using System.IO;

namespace NORDARIX.Utilitarios
{
    static class Util
    {
        //Verifca se o número informado é válido
        internal static Boolean ValidarNumeroEquipamento(String numEquipamento)
        {
            //Não validar pelo checkdigit, pois ele é zero.
            if (numEquipamento.Length != 4)
            {
                return false;
            }

            UInt64 num;
            if (!(UInt64.TryParse(numEquipamento, out num)))
                return false;
            return true;
        }

        #region Metodo PutSlash no caminho recebido
        /// <summary>
        /// Verifica se o caminho da pasta deve terminar com slash na apilação
        /// </summary>
        /// <param name="caminhoArquivo"> Caminho do Arquivo</param>
        /// <returns>Caminho do Arquivo terminado com slash se for necessário</returns>
        internal static string PutSlash(string caminhoArquivo)
        {
            // Expects a non-empty path. An empty string makes Substring throw
            // ArgumentOutOfRangeException.
            if (caminhoArquivo.Substring(caminhoArquivo.Length - 1) != "\\")
            {
                return caminhoArquivo + "\\";
            }
            else
            {
                return caminhoArquivo;
            }
        }
        #endregion



        /// <summary>
        /// Método que verifica se o arquivo para execução do modo Web está presente na mesma pasta do aplicativo.
        /// </summary>
        /// <param name="parametro">Parametro para identificar o cNPJ</param>
        /// <param name="saida">cNPJ selecionado no arquivo</param>
        /// <returns>Retorna false caso o arquivo não seja encontrado ou arquivo inválido 
        /// utilizando o cNPJ padrão.</returns>
        internal static bool verificaArquivoModoWeb(String parametro, ref String saida)
        {
            // Reads from the library's own folder, whatever the working directory is.
            String strArquivoAtivaWeb = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\ativamodoweb.txt";

            //Arquivo existe?
            if (File.Exists(strArquivoAtivaWeb))
            {
                //Arquivo Existe
                //Le Arquivo
                String[] linhas = File.ReadAllLines(strArquivoAtivaWeb);

                foreach (String s in linhas) //Percorre todas as linhas do arquivo
                {
                    //Separa a linha para Chave e Valor" id=12345678" retornara um array com 2 itens - "id" e "12345678"
                    String[] arr = s.Split(new char[] {':'}, 2);

                    if (arr.Length == 2) //Arquivo correto com parametro correto em Valor.
                    {
                        if (arr[0].Equals(parametro, StringComparison.InvariantCultureIgnoreCase)) //Caso seja exatamente o que estamos procurando.
                        {
                            if (arr[1].Length > 0) //Se tiver valor nessa chave
                            {
                                saida = arr[1];
                                return true;
                            }
                        }
                    }
                }
            }

            return false; //Nao foi explicitamente um retorno positivo
        }

        /// <summary>
        /// Método para trocar os caracteres inválidos por caracteres válidos;
        /// </summary>
        /// <param name="caracter">Caractere possivelmente inválido</param>
        /// <returns>O caractere válido que corresponde ao do parâmetro</returns>
        internal static char GetLowASCIIValidChar(char caracter)
        {
            // Characters up to 125 pass through unchanged, except ';'. Accented Latin-1 letters
            // map to their base letter. Anything else becomes '\0', which callers treat as "drop
            // this character".
            if (caracter <= Convert.ToChar(125) && caracter != Convert.ToChar(59)) { return caracter; }

            if (caracter >= Convert.ToChar(192) && caracter <= Convert.ToChar(196)) { return 'A'; }
            if (caracter >= Convert.ToChar(200) && caracter <= Convert.ToChar(203)) { return 'E'; }
            if (caracter >= Convert.ToChar(204) && caracter <= Convert.ToChar(207)) { return 'I'; }
            if (caracter == Convert.ToChar(209)) { return 'N'; }
            if (caracter >= Convert.ToChar(210) && caracter <= Convert.ToChar(214)) { return 'O'; }
            if (caracter >= Convert.ToChar(217) && caracter <= Convert.ToChar(220)) { return 'U'; }

            //Minusculas
            if (caracter >= Convert.ToChar(224) && caracter <= Convert.ToChar(229)) { return 'a'; }
            if (caracter >= Convert.ToChar(232) && caracter <= Convert.ToChar(235)) { return 'e'; }
            if (caracter >= Convert.ToChar(236) && caracter <= Convert.ToChar(239)) { return 'i'; }
            if (caracter == Convert.ToChar(241)) { return 'n'; }
            if (caracter >= Convert.ToChar(240) && caracter <= Convert.ToChar(246)) { return 'o'; }
            if (caracter >= Convert.ToChar(249) && caracter <= Convert.ToChar(252)) { return 'u'; }

            if (caracter == Convert.ToChar(221)) { return 'Y'; }
            if (caracter == Convert.ToChar(253)) { return 'y'; }

            if (caracter == Convert.ToChar(199))
                return 'C';
            if (caracter == Convert.ToChar(231))
                return 'c';
            else return Convert.ToChar(0); //Caractere nulo, pra pular esse caractere.

        }


        /// <summary>
        /// Método responsável por validar a existência do arquivo informado.
        /// Caso a pasta informada não exista também é retornado false.
        /// </summary>
        /// <param name="caminhoArquivo">Caminho do arquivo</param>
        /// <param name="nomeArquivo">Nome do arquivo</param>
        /// <param name="logEventos">Objeto de log de eventos</param>
        /// <returns>Retorna se o arquivo informado existe</returns>
        internal static bool VerificarExisteArquivo(string caminhoArquivo, string nomeArquivo, Log logEventos)
        {
            String arquivo = "";

            if (!Directory.Exists(caminhoArquivo))
            {
                logEventos.AdicionarErro(String.Format("O diretório, {0}, não foi localizado.", caminhoArquivo));
                return false;
            }
            else
            {
                arquivo = Util.PutSlash(caminhoArquivo) + nomeArquivo;

                if (!File.Exists(arquivo))
                {
                    logEventos.AdicionarErro(String.Format("O arquivo, {0}, não foi localizado.", arquivo));
                    return false;
                }
                else
                {
                    logEventos.AdicionarInformacao(String.Format("O arquivo, {0}, foi localizado.", arquivo));
                    return true;
                }
            }
        }


        /// <summary>
        /// Método responsável por validar a existência do arquivo informado.
        /// </summary>
        /// <param name="caminhoNomeArquivo">Caminho Completo do Arquivo</param>
        /// <param name="logEventos">Objeto de log de eventos</param>
        /// <returns>Retorna se o arquivo informado existe</returns>
        internal static bool VerificarExisteArquivo(string caminhoNomeArquivo, Log logEventos)
        {
            if (!File.Exists(caminhoNomeArquivo))
            {
                logEventos.AdicionarErro(String.Format("O arquivo, {0}, não foi localizado.", caminhoNomeArquivo));
                return false;
            }
            else
            {
                logEventos.AdicionarInformacao(String.Format("O arquivo, {0}, foi localizado.", caminhoNomeArquivo));
                return true;
            }

        }

        /// <summary>
        /// Método responsável por validar a existência do diretório informado.
        /// </summary>
        /// <param name="caminhoNomeArquivo">Caminho Completo do Diretório ou de um arquivo no diretório</param>
        /// <param name="logEventos">Objeto de log de eventos</param>
        /// <returns>Retorna se o diretório informado existe</returns>
        internal static bool VerificarExisteDiretorio(string caminhoNomeArquivo, Log logEventos)
        {
            string diretorio = "";
            try
            {
                diretorio = Path.GetDirectoryName(caminhoNomeArquivo);
                if (diretorio == null)
                {
                    diretorio = caminhoNomeArquivo;
                }
                // Path.GetDirectoryName throws on an invalid path and is caught below as false.
                // A folder is given with its trailing separator, so its directory is itself.
                if (!Directory.Exists(diretorio))
                {
                    logEventos.AdicionarErro(String.Format("O diretório, {0}, não foi localizado.", caminhoNomeArquivo));
                    return false;
                }
                else
                {
                    logEventos.AdicionarInformacao(String.Format("O diretório, {0}, foi localizado.", caminhoNomeArquivo));
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Valida se o Cpf é válido
        /// </summary>
        /// <param name="cpf">CPF a ser validado</param>
        /// <returns>True se o CPF for válido e False se for inválido</returns>
        internal static bool CPFValido(string cpf)
        {
            // Check digit rule for both digits: r = weighted sum % 11, digit = 0 if r < 2, else 11
            // - r. Example: 111444777 gives a first sum of 162, r = 8, digit 3. Then 1114447773
            // gives 216, r = 7, digit 4, so 111.444.777-34 is valid.
            int[] multiplicador1 = new int[9] { 10, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = new int[10] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 };

            //Aparando os espaços em branco
            cpf = cpf.Trim();
            // Only dots and dashes are removed. Any other separator fails the length or parse
            // checks.
            cpf = cpf.Replace(".", "").Replace("-", "");

            if (cpf.Length != 11)
                return false;

            long num;
            if (!(long.TryParse(cpf, out num)))
                return false;

            num = 0;

            string tempCpf;
            string digito;

            tempCpf = cpf.Substring(0, 9);

            int soma = 0;
            for (int i = 0; i < 9; i++)
            {
                soma += int.Parse(tempCpf[i].ToString()) * multiplicador1[i];
            }

            num = (soma % 11);
            if (num < 2)
            {
                num = 0;
            }
            else
            {
                num = 11 - num;
            }

            digito = num.ToString();

            tempCpf = tempCpf + digito;
            soma = 0;
            for (int i = 0; i < 10; i++)
            {
                soma += int.Parse(tempCpf[i].ToString()) * multiplicador2[i];
            }

            num = (soma % 11);
            if (num < 2)
            {
                num = 0;
            }
            else
            {
                num = 11 - num;
            }

            digito += num.ToString();

            // After the length check, EndsWith compares exactly the last two digits.
            return cpf.EndsWith(digito);
        }

        /// <summary>
        /// Valida se o CNPJ é válido
        /// </summary>
        /// <param name="cnpj">CNPJ a ser validado</param>
        /// <returns>True caso o CNPJ seja válido ou false se o CNPJ for inválido.</returns>
        internal static bool CNPJValido(string cnpj)
        {
            // Same remainder rule as CPF: digit = 0 if the weighted sum % 11 is below 2, otherwise
            // 11 minus the remainder. This is applied over 12 and then 13 digits.
            int[] multiplicador1 = new int[12] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };
            int[] multiplicador2 = new int[13] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 };

            cnpj = cnpj.Trim();
            cnpj = cnpj.Replace(".", "").Replace("-", "").Replace("/", "");

            long num;
            if (!(long.TryParse(cnpj, out num)))
                return false;

            // Verifica se o tamanho é 14
            if (cnpj.Length != 14)
                return false;

            num = 0;

            int soma = 0;

            string digito;
            string tempCnpj = cnpj.Substring(0, 12);
            for (int i = 0; i < 12; i++)
                soma += int.Parse(tempCnpj[i].ToString()) * multiplicador1[i];
            num = (soma % 11);

            if (num < 2)
            {
                num = 0;
            }
            else
            {
                num = 11 - num;
            }

            digito = num.ToString();

            tempCnpj = tempCnpj + digito;
            soma = 0;
            for (int i = 0; i < 13; i++)
            {
                soma += int.Parse(tempCnpj[i].ToString()) * multiplicador2[i];
            }
            num = (soma % 11);

            if (num < 2)
            {
                num = 0;
            }
            else
            {
                num = 11 - num;
            }

            digito += num.ToString();

            return cnpj.EndsWith(digito);
        }

        /// <summary>
        /// Método responsável por validar se o CEI é válido
        /// </summary>
        /// <param name="cei">CEI a ser validado</param>
        /// <returns>True caso o CEI seja válido e false para CEI Inválido</returns>
        internal static bool CEIValido(string cei)
        {
            if (cei == null)
            {
                return false;
            }
            long num;
            string outraCei;
            outraCei = cei.Trim();
            outraCei = outraCei.Replace(".", "").Replace("-", "").Replace("/", "");

            if (!(long.TryParse(outraCei, out num)))
                return false;

            // 12 digits: 11 weighted digits followed by one check digit.
            if (outraCei.Length != 12)
                return false;

            var i = 0;
            var digitoInformado = Convert.ToInt32(outraCei[11].ToString());
            var pesos = new int[11] { 7, 4, 1, 8, 5, 2, 1, 6, 3, 7, 4 };
            var digito = 0;
            for (i = 0; i < outraCei.Length - 1; i++)
            {
                digito = digito + (Convert.ToInt32(outraCei[i].ToString()) * pesos[i]);
            }

            // Takes the last two digits of the weighted sum and adds them. The last digit d of
            // that result gives the check digit 10 - d, or 0 when d is 0. Example: sum 237 gives
            // "37", 3+7 = 10, d = 0, check digit 0.
            string calculo = digito.ToString().PadLeft(2, '0');
            calculo = calculo.Substring(calculo.Length - 2, 2);
            {
                digito = Convert.ToInt32(calculo[0].ToString()) + Convert.ToInt32(calculo[1].ToString());
                calculo = digito.ToString();
                int verificador = Convert.ToInt32(calculo.Substring(calculo.Length - 1, 1));

                if (verificador == 0) //Correção para casos de verificador ser 0 e não 10.
                { verificador = 0; }
                else { verificador = 10 - verificador; } //Se o digíto for 10 o dígito verificador deve ser 0.

                return digitoInformado.Equals(verificador);
            }
        }


        #region Verificar Sistema Operacional

        /// <summary>
        /// Método para verificar se o Sistema Operacional da Máquina é Vista ou Superior.
        /// </summary>
        /// <returns>True se for Vista ou Superior.</returns>
        internal static bool IsWinVistaOrLater()
        {
            System.OperatingSystem os = System.Environment.OSVersion;

            if (os.Platform == System.PlatformID.Win32NT
                || os.Platform == System.PlatformID.Win32Windows)
            {
                // Vista reports major version 6, so anything above 5 counts.
                if (os.Version.Major > 5)
                    return true;
            }
            return false;
        }

        #endregion


        }
}
