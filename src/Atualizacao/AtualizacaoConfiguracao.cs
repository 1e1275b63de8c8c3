/*
 * Builds a fixed table of update parameters, reads each one from an INI file or takes its default,
 * and checks it by its type. Values that pass are stored, often converted, in the parameter's
 * ValorLidoArquivo, where GetParametro can find them later. ValidarArquivo drives the flow: it
 * fills the table through ConfigurarParametros, then reads each entry from its section and key and
 * applies the DataDiaMes, Texto or Evento rules. Evento entries are passed to the handlers wired
 * in ConfigurarParametros, which find their own entry with LocalizarItem and write the converted
 * value back. Most failures are logged through Comunicador's event log, and any check that returns
 * false ends validation at once.
 */
using System;
using System.Collections.Generic;
using NORDARIX.Defs;

namespace NORDARIX.Atualizacao
{
    /// <summary>
    /// The only instance state is the parameter table, and the handlers registered on its entries
    /// are this object's own methods, so they read and write the same table that ValidarArquivo
    /// walks.
    /// </summary>
    class AtualizacaoConfiguracao
    {
        /// <summary>
        /// Parameters in insertion order. The table is empty after construction and is filled only
        /// by ConfigurarParametros, so lookups made before ValidarArquivo find nothing:
        /// LocalizarItem gives -1 and GetParametro gives null.
        /// </summary>
        private List<ParametrosConfiguracoes> parametros;

        public AtualizacaoConfiguracao()
        {
            parametros = new List<ParametrosConfiguracoes>();
        }

        /// <summary>
        /// Registers the parameters in a fixed order. ValidarArquivo reads and checks them in this
        /// same order, so after a failure the later entries are never read.
        /// </summary>
        private void ConfigurarParametros()
        {
            // The two DataDiaMes entries must read as day, slash, month, like the default "00/00",
            // which passes the checks with day 0 and month 0.
            ParametrosConfiguracoes parametro = ParametrosConfiguracoes.AddParametro("InicioVerao", 5, "00/00", TipoParametro.DataDiaMes, "HorarioVerao");
            parametros.Add(parametro);
            parametro = ParametrosConfiguracoes.AddParametro("FimVerao", 5, "00/00", TipoParametro.DataDiaMes, "HorarioVerao");
            parametros.Add(parametro);
            // For Texto entries with listed values, only those values are accepted, compared
            // ignoring case. ValidarArquivo stores the text as read, not the number given with
            // each value.
            parametro = ParametrosConfiguracoes.AddParametro("HabilitaDigitacao", 0, "NAO", TipoParametro.Texto, "PARAMETROSGERAIS");
            parametro.Secao = "PARAMETROSGERAIS";
            parametro.AddValor("NAO", 0);
            parametro.AddValor("SIM", 1);
            parametros.Add(parametro);
            // For Evento entries, ValidarArquivo skips the list check. The listed values are
            // consulted only by the attached handler, which maps "25" and "ABA" to "0" and "WI" to
            // "1".
            parametro = ParametrosConfiguracoes.AddParametro("CodigoBarras", 0, "ABA", TipoParametro.Evento, "CRACHA");
            parametro.Secao = "CRACHA";
            parametro.AddValor("25", 0);
            parametro.AddValor("ABA", 3);
            parametro.AddValor("WI", 4);
            parametro.OnValidaParametro += ValidarTipoCodigoCracha;
            parametros.Add(parametro);
            // The default mask is 48 characters, sixteen three-character fields. ValidarCracha
            // drops the first two fields and converts the remaining twelve.
            parametro = ParametrosConfiguracoes.AddParametro("MascaraCracha", 0, "D01D02D03D04D05D06D07D08D09D10D11D12D13D14D15D16", TipoParametro.Evento, "CRACHA");
            parametro.Secao = "CRACHA";
            parametro.OnValidaParametro += ValidarCracha;
            parametros.Add(parametro);
            parametro = ParametrosConfiguracoes.AddParametro("ModoMarcacaoBiometria", 0, "SIM", TipoParametro.Texto, "ParametrosGerais");
            parametro.Secao = "PARAMETROSGERAIS";
            parametro.AddValor("NAO", 0);
            parametro.AddValor("SIM", 1);
            parametros.Add(parametro);
            // ValidarLeitorCracha replaces the accepted name with its digit; for example,
            // "PROXIMIDADE" becomes "2".
            parametro = ParametrosConfiguracoes.AddParametro("LeitorCracha", 0, "NENHUM", TipoParametro.Evento, "MODELO");
            parametro.Secao = "MODELO";
            parametro.AddValor("NENHUM", 0);
            parametro.AddValor("INFRAVERMELHO", 1);
            parametro.AddValor("PROXIMIDADE", 2);
            parametro.AddValor("AMBOS", 3);
            parametro.OnValidaParametro += ValidarLeitorCracha;
            parametros.Add(parametro);
            parametro = ParametrosConfiguracoes.AddParametro("LeitorBiometrico", 0, "NENHUM", TipoParametro.Evento, "MODELO");
            parametro.Secao = "MODELO";
            parametro.AddValor("NENHUM", 0);
            parametro.AddValor("CAMA", 1);
            parametro.OnValidaParametro += ValidarLeitorBiometrico;
            parametros.Add(parametro);
            // With no file, the empty default reaches ValidarNomeModelo, which stores a single NUL
            // character in its place.
            parametro = ParametrosConfiguracoes.AddParametro("NomeModelo", 0, "", TipoParametro.Evento, "MODELO");
            parametro.Secao = "MODELO";
            parametro.OnValidaParametro += ValidarNomeModelo;
            parametros.Add(parametro);
            // Unlike NomeModelo, this value is stored untrimmed.
            parametro = ParametrosConfiguracoes.AddParametro("NumeroSerie", 17, "00000000000000000", TipoParametro.Evento, "MODELO");
            parametro.OnValidaParametro += ValidarNumeroSerie;
            parametro.Secao = "MODELO";
            parametros.Add(parametro);
        }

        /// <summary>
        /// Returns the index of the first entry whose name matches exactly, case included, or -1 if
        /// none does. GetParametro, by contrast, ignores case and returns the entry itself.
        /// </summary>
        internal int LocalizarItem(string nomeParametro)
        {
            for (int i = 0; i < parametros.Count; i++)
            {
                if (parametros[i].Nome == nomeParametro)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Handler for NomeModelo: accepts at most 8 characters after trimming and stores the
        /// trimmed text. For example, "  ABC  " is stored as "ABC", while "ABCDEFGHI" is logged and
        /// rejected.
        /// </summary>
        internal bool ValidarNomeModelo(string valorParametro)
        {
            int localParametro = LocalizarItem("NomeModelo");
            if (localParametro < 0)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                    "NomeModelo",
                                                    "Não localizado."));
                return false;
            }
            // A null or empty value becomes one NUL character, which Trim keeps because it is not
            // white space. So the stored value is never empty, and the Trim calls below never see
            // null.
            if (String.IsNullOrEmpty(valorParametro))
            {
                valorParametro = Convert.ToString(Convert.ToChar(0));
            }
            if (valorParametro.Trim().Length > 8)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                    "NomeModelo",
                                                    "Maior que 8 caracteres."));
                return false;
            }

            parametros[localParametro].ValorLidoArquivo = valorParametro.Trim();
            return true;
        }

        /// <summary>
        /// Handler for NumeroSerie: looks up its entry, logs when the trimmed value is not 17
        /// characters, and stores the value as given, without trimming.
        /// </summary>
        internal bool ValidarNumeroSerie(string valorParametro)
        {
            int localParametro = LocalizarItem("NumeroSerie");
            if (localParametro < 0)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                    "NumeroSerie",
                                                    "Não localizado."));
                return false;
            }
            if (valorParametro.Trim().Length != 17)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                    "NumeroSerie",
                                                    "Tem que ter 17 caracteres."));
            }

            parametros[localParametro].ValorLidoArquivo = valorParametro;
            return true;
        }


        /// <summary>
        /// Handler for LeitorCracha: first accepts only a name in the entry's value list, compared
        /// ignoring case. It then replaces the stored name with its digit, 0 to 3, in the order
        /// NENHUM, INFRAVERMELHO, PROXIMIDADE, AMBOS.
        /// </summary>
        internal bool ValidarLeitorCracha(string valorParametro)
        {
            int localParametro;
            bool bValido = false;
            localParametro = LocalizarItem("LeitorCracha");
            if (localParametro < 0)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                    "CodigoBarras",
                                                    "Não localizado."));
                return false;
            }
            for (int i = 0; i < parametros[localParametro].Valores.Count; i++)
            {
                if (String.Equals(parametros[localParametro].Valores[i].ValorValido, valorParametro, StringComparison.CurrentCultureIgnoreCase))
                {
                    bValido = true;
                    // Stores the text as received. The switch below then overwrites it with the
                    // code, or with an empty string on failure.
                    parametros[localParametro].ValorLidoArquivo = valorParametro;
                    break;
                }
            }
            if (!bValido)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                    "LeitorCracha",
                                                    "Valor inválido."));
                return false;
            }
            // The switch compares the stored text exactly; for example, "AMBOS" becomes "3". Any
            // text that no case lists leaves the entry empty and is rejected.
            switch (parametros[localParametro].ValorLidoArquivo)
            {
                case "NENHUM":
                    parametros[localParametro].ValorLidoArquivo = "0";
                    break;
                case "INFRAVERMELHO":
                    parametros[localParametro].ValorLidoArquivo = "1";
                    break;
                case "PROXIMIDADE":
                    parametros[localParametro].ValorLidoArquivo = "2";
                    break;
                case "AMBOS":
                    parametros[localParametro].ValorLidoArquivo = "3";
                    break;
                default:
                    parametros[localParametro].ValorLidoArquivo = String.Empty;
                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                        "LeitorCracha",
                                                        "Valor inválido para o tipo de leitor."));
                    return false;
            }
            return true;

        }

        /// <summary>
        /// Handler for LeitorBiometrico, with the same two steps as ValidarLeitorCracha: list
        /// membership ignoring case, then "NENHUM" becomes "0" and "CAMA" becomes "1".
        /// </summary>
        internal bool ValidarLeitorBiometrico(string valorParametro)
        {
            int localParametro;
            bool bValido = false;
            localParametro = LocalizarItem("LeitorBiometrico");
            if (localParametro < 0)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                    "LeitorBiometrico",
                                                    "Não localizado."));
                return false;
            }
            for (int i = 0; i < parametros[localParametro].Valores.Count; i++)
            {
                if (String.Equals(parametros[localParametro].Valores[i].ValorValido, valorParametro, StringComparison.CurrentCultureIgnoreCase))
                {
                    bValido = true;
                    parametros[localParametro].ValorLidoArquivo = valorParametro;
                    break;
                }
            }
            if (!bValido)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                    "LeitorBiometrico",
                                                    "Valor inválido."));
                return false;
            }
            switch (parametros[localParametro].ValorLidoArquivo)
            {
                case "NENHUM":
                    parametros[localParametro].ValorLidoArquivo = "0";
                    break;
                case "CAMA":
                    parametros[localParametro].ValorLidoArquivo = "1";
                    break;
                default:
                    parametros[localParametro].ValorLidoArquivo = String.Empty;
                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                        "LeitorBiometrico",
                                                        "Valor inválido para o tipo de leitor."));
                    return false;
            }
            return true;

        }

        /// <summary>
        /// Handler for CodigoBarras, with the same two steps: "25" and "ABA" are both stored as
        /// "0", and "WI" as "1".
        /// </summary>
        internal bool ValidarTipoCodigoCracha(string valorParametro)
        {
            int localParametro;
            bool bValido = false;
            localParametro = LocalizarItem("CodigoBarras");
            if (localParametro < 0)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                    "CodigoBarras",
                                                    "Não localizado."));
                return false;
            }
            for (int i = 0; i < parametros[localParametro].Valores.Count; i++)
            {
                if (String.Equals(parametros[localParametro].Valores[i].ValorValido, valorParametro, StringComparison.CurrentCultureIgnoreCase))
                {
                    bValido = true;
                    parametros[localParametro].ValorLidoArquivo = valorParametro;
                    break;
                }
            }
            if (!bValido)
            {
                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                    "CodigoBarras",
                                                    "Valor inválido."));
                return false;
            }
            switch (parametros[localParametro].ValorLidoArquivo)
            {
                // Two accepted names share one code, so a later reader of ValorLidoArquivo cannot
                // tell "25" from "ABA".
                case "25":
                case "ABA":
                    parametros[localParametro].ValorLidoArquivo = "0";
                    break;
                case "WI":
                    parametros[localParametro].ValorLidoArquivo = "1";
                    break;
                default:
                    parametros[localParametro].ValorLidoArquivo = String.Empty;
                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização esta inválido. Campo: {0} Motivo: {1}",
                                                        "CodigoBarras",
                                                        "Valor inválido para o tipo de leitor."));
                    return false;
            }
            return true;

        }

        /// <summary>
        /// Handler for MascaraCracha. It accepts 36 or 48 characters, ignoring case, and a
        /// 48-character mask loses its first two fields. Each remaining field is a D or F followed
        /// by two digits, or "000". A D field may name 0 to 14, an F field 0 to 9. The fields are
        /// then re-encoded, two characters each, into 24 characters. Failures here return false
        /// without a log entry.
        /// </summary>
        internal bool ValidarCracha(string valorParametro)
        {
            int j = 0;
            int d = 0;
            int tam = 16;
            string MascaraLida = "";
            string campo = "";
            string campoMsg = "";

            MascaraLida = valorParametro.ToUpper();

            if (((MascaraLida.Length % 3) != 0) || (MascaraLida.Length != 48 && MascaraLida.Length != 36))
                return false;
            // From 48 characters only positions 6 to 41 are kept; for example, the default
            // "D01D02D03…D16" becomes "D03D04…D14".
            if (MascaraLida.Length == 48)
            {
                MascaraLida = MascaraLida.Substring(6, 36);
            }
            // The first pass checks every field before anything is stored. The first character may
            // be a letter only if it is D or F, where F lowers the limit from 14 to 9. Every other
            // character must be a digit.
            for (j = 0; j < MascaraLida.Length; j += 3)
            {
                campo = MascaraLida.Substring(j, 3);
                tam = 14;
                for (int k = 0; k < campo.Length; k++)
                {
                    if (Int32.TryParse(campo.Substring(k, 1), out d))
                    {
                        campoMsg += campo.Substring(k, 1);
                    }
                    else
                    {
                        // A D or F anywhere but the first position, or any other letter, rejects
                        // the mask; for example, "0D1" fails at k = 1.
                        if (k == 0 &&
                            (String.Equals(campo.Substring(k, 1), "D", StringComparison.CurrentCultureIgnoreCase)
                            || (String.Equals(campo.Substring(k, 1), "F", StringComparison.CurrentCultureIgnoreCase))))
                        {
                            if (String.Equals(campo.Substring(k, 1), "F", StringComparison.CurrentCultureIgnoreCase))
                                tam = 9;
                            continue;
                        }
                        return false;
                    }
                }
                // Three digits mean the field has no letter. Only "000" is allowed in that form,
                // and it gives d = 0.
                if (campoMsg.Length == 3 && campoMsg != "000")
                    return false;
                Int32.TryParse(campoMsg, out d);
                // Each field has a limit: "D14" passes at 14, "F12" fails because 12 exceeds 9,
                // and "D15" fails because 15 exceeds 14.
                if (d < 0 || d > tam)
                    return false;
                campoMsg = "";
            }

            // The second pass encodes each field into two characters and appends them to the
            // entry's stored value. The final length test expects that value to start empty.
            int localParametro = LocalizarItem("MascaraCracha");
            j = 0;
            int posicao = 0;
            while (j < MascaraLida.Length)
            {
                campo = MascaraLida.Substring(j, 3);
                // The two digits give the position. Any position below 2 or above 14, such as in
                // "000" or "D01", becomes "00".
                posicao = System.Convert.ToInt16(campo.Substring(1, 2));
                if (posicao < 2 || posicao > 14)
                {
                    parametros[localParametro].ValorLidoArquivo += "00";
                    j += 3;
                    continue;
                }

                // Keeps the letter, then writes the position minus one as a single character: 2 to
                // 10 become "1" to "9", and 11 to 14 become "A" to "D". For example, "D03" gives
                // "D2" and "D14" gives "DD".
                parametros[localParametro].ValorLidoArquivo += campo.Substring(0, 1);
                switch (posicao)
                {
                    case 11:
                        parametros[localParametro].ValorLidoArquivo += "A";
                        break;
                    case 12:
                        parametros[localParametro].ValorLidoArquivo += "B";
                        break;
                    case 13:
                        parametros[localParametro].ValorLidoArquivo += "C";
                        break;
                    case 14:
                        parametros[localParametro].ValorLidoArquivo += "D";
                        break;
                    default:
                        parametros[localParametro].ValorLidoArquivo += (posicao - 1).ToString();
                        break;
                }
                j += 3;
            }
            // Twelve fields at two characters each make 24; the default mask yields
            // "D2D3D4D5D6D7D8D9DADBDCDD".
            if (parametros[localParametro].ValorLidoArquivo.Length != 24)
                return false;
            return true;
        }

        /// <summary>
        /// Reads and checks every parameter against the INI file named by arquivo, or against the
        /// defaults alone when arquivo is null or empty. Returns true only if all of them pass. The
        /// first failure returns false, and later entries are neither read nor stored.
        /// </summary>
        internal bool ValidarArquivo(string arquivo)
        {
            IniFile inifile = null;
            if (!String.IsNullOrEmpty(arquivo))
            {
                inifile = new IniFile(arquivo);
            }
            // Fills the table on each call. It must run before the loop, because the handlers look
            // up their entries by name in this table.
            ConfigurarParametros();
            {
                string valorArquivo;
                for (int i = 0; i < parametros.Count; i++)
                {
                    if (inifile != null)
                    {
                        // Reads the value by the entry's section and name, passing the entry's
                        // default as the value to fall back on.
                        valorArquivo = inifile.IniReadValue(parametros[i].Secao, parametros[i].Nome, parametros[i].ValorPadraoArquivo);
                    }
                    else
                    {
                        valorArquivo = parametros[i].ValorPadraoArquivo;
                    }

                    switch (parametros[i].TipoParametroArquivo)
                    {
                        // Integer entries: the value must be at least TamanhoArquivo long and lie
                        // between Valores[0] and Valores[1] as bounds. A non-number, or an entry
                        // with fewer than two listed values, throws and is logged as not an
                        // integer.
                        case TipoParametro.Inteiro:
                            if (valorArquivo.Length < parametros[i].TamanhoArquivo)
                            {
                                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                    arquivo,
                                                                    parametros[i].Nome,
                                                                    "Tamanho inválido."));
                                return false;
                            }
                            try
                            {
                                if (Convert.ToInt64(valorArquivo) < Convert.ToInt64(parametros[i].Valores[0].ValorValido) ||
                                    Convert.ToInt64(valorArquivo) > Convert.ToInt64(parametros[i].Valores[1].ValorValido))
                                {
                                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                        arquivo,
                                                                        parametros[i].Nome,
                                                                        "Valor inválido."));
                                    return false;
                                }
                                parametros[i].ValorLidoArquivo = valorArquivo;
                            }
                            catch (Exception)
                            {
                                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                    arquivo,
                                                                    parametros[i].Nome,
                                                                    "Não é um valor inteiro."));
                                return false;
                            }
                            break;
                        case TipoParametro.Texto:
                            // A TamanhoArquivo of 0 disables the length check.
                            if (parametros[i].TamanhoArquivo > 0 && valorArquivo.Length != parametros[i].TamanhoArquivo)
                            {
                                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                    arquivo,
                                                                    parametros[i].Nome,
                                                                    "Tamanho inválido."));
                                return false;
                            }
                            // Without listed values, any text is accepted but nothing is stored in
                            // ValorLidoArquivo. With values, the match ignores case and the text
                            // is stored as read; for example, "sim" is stored as "sim".
                            if (parametros[i].Valores.Count > 0)
                            {
                                bool bValido = false;
                                for (int j = 0; j < parametros[i].Valores.Count; j++)
                                {
                                    if (String.Equals(parametros[i].Valores[j].ValorValido, valorArquivo, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        bValido = true;
                                        parametros[i].ValorLidoArquivo = valorArquivo;
                                        break;
                                    }
                                }
                                if (!bValido)
                                {
                                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                        arquivo,
                                                                        parametros[i].Nome,
                                                                        "Valor inválido."));
                                    return false;
                                }
                            }
                            break;
                        case TipoParametro.DataDiaMes:
                            // Day and month are tested as two digits at positions 0-1 and 3-4,
                            // with a slash at position 2. For example, "15/10" passes, "15-10"
                            // fails the slash test and "32/01" fails the day test. Non-digits such
                            // as "ab/01" throw in Convert and end in the catch.
                            if (valorArquivo.Length != parametros[i].TamanhoArquivo)
                            {
                                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                    arquivo,
                                                                    parametros[i].Nome,
                                                                    "Tamanho inválido."));
                                return false;
                            }
                            try
                            {
                                if (valorArquivo.Substring(2, 1) != "/")
                                {
                                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                        arquivo,
                                                                        parametros[i].Nome,
                                                                        "Valor inválido."));
                                    return false;
                                }
                                if (Convert.ToInt16(valorArquivo.Substring(0, 2)) < 0 ||
                                    Convert.ToInt64(valorArquivo.Substring(0, 2)) > 31)
                                {
                                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                        arquivo,
                                                                        parametros[i].Nome,
                                                                        "Dia inválido."));

                                    return false;
                                }
                                if (Convert.ToInt16(valorArquivo.Substring(3, 2)) < 0 ||
                                    Convert.ToInt64(valorArquivo.Substring(3, 2)) > 12)
                                {
                                    Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                        arquivo,
                                                                        parametros[i].Nome,
                                                                        "Mês inválido."));
                                    return false;
                                }
                                parametros[i].ValorLidoArquivo = valorArquivo;
                            }
                            catch (Exception)
                            {
                                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                    arquivo,
                                                                    parametros[i].Nome,
                                                                    "Não é um valor inteiro."));
                                return false;
                            }
                            break;
                        case TipoParametro.Evento:
                            // Evento entries are length-checked only when TamanhoArquivo is
                            // nonzero. Conversion and storage are left to the handler reached
                            // through ValidarParametro, and a false from it ends validation
                            // without a further log entry here.
                            if ((valorArquivo.Length != parametros[i].TamanhoArquivo) && (parametros[i].TamanhoArquivo != 0))
                            {
                                Comunicador.Instance.LogEventos.AdicionarErro(String.Format("O arquivo de atualização {0} esta inválido. Campo: {1} Motivo: {2}",
                                                                    arquivo,
                                                                    parametros[i].Nome,
                                                                    "Tamanho inválido."));
                                return false;
                            }

                            if (!parametros[i].ValidarParametro(valorArquivo))
                            {
                                return false;
                            }
                            break;
                    }
                }
            }
            // Reached only when every entry has passed. With no file, the message shows an empty
            // name.
            Comunicador.Instance.LogEventos.AdicionarInformacao(String.Format("O arquivo, {0}, foi validado com sucesso.", arquivo));
            return true;
        }

        /// <summary>
        /// Case-insensitive lookup that returns the first matching entry, or null when none matches
        /// or ValidarArquivo has not yet filled the table.
        /// </summary>
        internal ParametrosConfiguracoes GetParametro(string nomeParametro)
        {
            for (int i = 0; i < parametros.Count; i++)
            {
                if (parametros[i].Nome.Equals(nomeParametro, StringComparison.CurrentCultureIgnoreCase))
                {
                    return parametros[i];
                }
            }
            return null;

        }
    }
}
