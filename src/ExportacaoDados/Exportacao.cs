/*
 * Exposes status values in a file: a static table of tagged texts is rewritten to a file named
 * saida.prv in a chosen folder. init checks the folder, deletes any existing file, starts a 500 ms
 * timer and records the path. setValoresParaExp updates the table and marks it changed, and on
 * each tick SalvarEmAquivo writes the table as "TAG;value" lines when something has changed. The
 * table, the change flag and the path are static, shared by all callers and by the timer thread.
 * Values set before init stay marked as changed and are written on the first tick after it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Principal;
using System.Security.AccessControl;
using System.Timers;

namespace NORDARIX.ExportacaoDados
{
    class Exportacao
    {
        /// <summary>
        /// Three-letter tags that start each line of the file and key the table, plus the file name
        /// that init joins to the folder.
        /// </summary>
        public class Definicoes
        {
            public const String NOME_ARQUIVO_EXP = "saida.prv";
            /// <summary>
            /// HRA is never stored; getValoresParaWeb answers it with the current time.
            /// </summary>
            public const String TIPO_INFO_HORARIO = "HRA";
            public const String TIPO_INFO_RETORNO = "RET";
            public const String TIPO_INFO_STATUS = "STA";
            public const String TIPO_INFO_INFORMACOES = "INF";
            public const String TIPO_INFO_ERRO = "ERR";
            public const String TIPO_INFO_PROGRESSO = "PGR";
            public const String TIPO_INFO_NUMERO_SERIE = "NDS";
            public const String TIPO_INFO_NOME_MODELO = "NDM";
            public const String TIPO_INFO_VERSAO_FENVARIA = "VRS";


        }
        /// <summary>
        /// The values are shared by the static methods and by the timer callback, which runs on a
        /// thread-pool thread, so every access takes the dictionary's lock.
        /// </summary>
        private static Dictionary<String, String> valoresParaWeb = new Dictionary<String, String>();
        /// <summary>
        /// Set by every update and cleared by SalvarEmAquivo just before it writes.
        /// </summary>
        private static bool houveAlteracao = false;
        /// <summary>
        /// Full path of the output file. init sets it only after starting the timer, and while it
        /// is empty SalvarEmAquivo returns false without writing.
        /// </summary>
        private static String caminhoArq = "";
        /// <summary>
        /// Once started, the timer ticks every 500 ms, so a change waits at most about one interval
        /// before it reaches the file.
        /// </summary>
        private static System.Timers.Timer aTimer = new System.Timers.Timer(500);  //Cria o tempo de 500 milisegundos

        /// <summary>
        /// Attaches the tick handler and starts the timer with AutoReset, so it keeps firing until
        /// disabled; init calls it.
        /// </summary>
        public static void iniciaTime()
        {
            // Hook up the Elapsed event for the timer. 
            aTimer.Elapsed += OnTimedEvent;
            aTimer.AutoReset = true;
            aTimer.Enabled = true;
        }

        //método executado quando der o tempo
        private static void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            SalvarEmAquivo();

        }

        /// <summary>
        /// Stores text under key, and a nonzero valorN is prefixed in hexadecimal: valorN 0x4114
        /// with valorT "Gerando" stores "4114;Gerando". With modoConcatenar, the new text is
        /// appended after a line break and a repeated "key;" prefix. So storing "A" and then "B"
        /// under ERR writes the lines "ERR;A" and "ERR;B".
        /// </summary>
        public static void setValoresParaExp(String key, Int32 valorN, String valorT, Boolean modoConcatenar = false)
        {
            if (valorN != 0)
                valorT = valorN.ToString("X") + ";" + valorT;

            lock (valoresParaWeb)
            {
                if (valoresParaWeb.ContainsKey(key))
                {
                    valoresParaWeb[key] = modoConcatenar ? valoresParaWeb[key] + Environment.NewLine + key + ";" + valorT : valorT;
                }//if
                else
                {
                    valoresParaWeb.Add(key, valorT);
                }//else
                houveAlteracao = true;
            }
        }

        /// <summary>
        /// Returns the current time with milliseconds for HRA, the stored text for other keys, and
        /// an empty string for keys not in the table.
        /// </summary>
        public static String getValoresParaWeb(String key)
        {
            String retorno = "";
            if (key == Definicoes.TIPO_INFO_HORARIO)
                retorno = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"); //formato string para comparacao com o milesegundo
            else
                lock (valoresParaWeb)
                {
                    if (valoresParaWeb.ContainsKey(key))
                        retorno = valoresParaWeb[key];
                }

            return retorno;
        }

        public static void escreverlinhasDebug()
        {
            Int32 totalCaract = getValoresParaWeb(Definicoes.TIPO_INFO_RETORNO).Length;
            if (getValoresParaWeb(Definicoes.TIPO_INFO_STATUS).Length > 0)
                totalCaract = getValoresParaWeb(Definicoes.TIPO_INFO_RETORNO).Length;
            totalCaract = getValoresParaWeb(Definicoes.TIPO_INFO_PROGRESSO).Length;
            totalCaract = getValoresParaWeb(Definicoes.TIPO_INFO_INFORMACOES).Length;
            totalCaract = getValoresParaWeb(Definicoes.TIPO_INFO_ERRO).Length;
            totalCaract = getValoresParaWeb(Definicoes.TIPO_INFO_NUMERO_SERIE).Length;
            totalCaract = getValoresParaWeb(Definicoes.TIPO_INFO_NOME_MODELO).Length;
            totalCaract = getValoresParaWeb(Definicoes.TIPO_INFO_VERSAO_FENVARIA).Length;
        }

        /// <summary>
        /// Prepares the output file in caminhoArquivo and starts the timer. Returns false, without
        /// starting the timer, when the folder is missing or not writable, or when any step throws,
        /// as GetFullPath does for an empty path.
        /// </summary>
        public static bool init(String caminhoArquivo)
        {
            try
            {
                // Ensures a trailing backslash; for example, C:\dados becomes C:\dados\ before it
                // is resolved.
                if (caminhoArquivo.LastIndexOf("\\") != caminhoArquivo.Length - 1)
                {
                    caminhoArquivo += "\\";
                }
                String diretorioBase = Path.GetFullPath(caminhoArquivo);
                // Paths of three characters or fewer after resolving, such as a drive root like
                // C:\, skip the existence and permission checks.
                if (diretorioBase.Length > 3)
                {
                    if (!Directory.Exists(diretorioBase))
                    {
                        return false;
                    }
                    else
                    {
                        if (!PermissaoEscrita(diretorioBase))
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(caminhoArquivo))
                    {
                        return false;
                    }
                }
                caminhoArquivo += "\\" + Definicoes.NOME_ARQUIVO_EXP;
                // Any existing file is removed, so the first write starts from an empty file even
                // in incremental mode.
                if (File.Exists(caminhoArquivo))
                {
                    File.Delete(caminhoArquivo);
                }
            }//try
            catch
            {
                return false;
            }//catch
            // The timer starts before the path is stored. A tick in between finds the path empty
            // and writes nothing, and the change flag stays set.
            iniciaTime();
            caminhoArq = caminhoArquivo;
            return true;
        }

        /// <summary>
        /// Writes only when something changed since the last successful write. The flag is cleared
        /// before the values are read, so a value set during the write marks the next tick; after
        /// a failed write it is set again, so the next tick tries again.
        /// </summary>
        public static bool SalvarEmAquivo()
        {
            if (houveAlteracao)
            {
                try
                {
                    if (caminhoArq.Length < 1)
                        return false;
                    houveAlteracao = false;

                    // In incremental mode each snapshot is appended to the file; otherwise each
                    // write replaces it. FileShare.ReadWrite lets other processes keep the file
                    // open meanwhile.
                    using (FileStream stream = new FileStream(caminhoArq, Comunicador.Instance.ModoWebIncremental ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.ReadWrite))
                    {
                        // Encoding.Unicode writes UTF-16 little-endian text, with a byte-order
                        // mark at the start of the file.
                        using (StreamWriter writer = new StreamWriter(stream, System.Text.Encoding.Unicode))
                        {

                            String textHorario = Definicoes.TIPO_INFO_HORARIO + ";" + getValoresParaWeb(Definicoes.TIPO_INFO_HORARIO);
                            String textNumSerie = Definicoes.TIPO_INFO_NUMERO_SERIE + ";" + getValoresParaWeb(Definicoes.TIPO_INFO_NUMERO_SERIE);
                            String textNomeModelo = Definicoes.TIPO_INFO_NOME_MODELO + ";" + getValoresParaWeb(Definicoes.TIPO_INFO_NOME_MODELO);
                            String textVersaoFENVARIA = Definicoes.TIPO_INFO_VERSAO_FENVARIA + ";" + getValoresParaWeb(Definicoes.TIPO_INFO_VERSAO_FENVARIA);
                            String textRetorno = Definicoes.TIPO_INFO_RETORNO + ";" + getValoresParaWeb(Definicoes.TIPO_INFO_RETORNO);
                            String textStatus = Definicoes.TIPO_INFO_STATUS + ";" + getValoresParaWeb(Definicoes.TIPO_INFO_STATUS);
                            String textProgresso = Definicoes.TIPO_INFO_PROGRESSO + ";" + getValoresParaWeb(Definicoes.TIPO_INFO_PROGRESSO);
                            String textInformacoes = Definicoes.TIPO_INFO_INFORMACOES + ";" + getValoresParaWeb(Definicoes.TIPO_INFO_INFORMACOES);
                            String textErros = Definicoes.TIPO_INFO_ERRO + ";" + getValoresParaWeb(Definicoes.TIPO_INFO_ERRO);

                            // Each tag plus ";" is four characters, so Length > 4 means a value is
                            // present, and empty values get no line. HRA always has a value, so
                            // every snapshot has at least its time line.
                            if (textHorario.Length > 4)
                            {
                                writer.WriteLine(textHorario);
                            }//if
                            if (textRetorno.Length > 4)
                            {
                                writer.WriteLine(textRetorno);
                            }
                            // STA is written only when RET is empty, so a return text hides the
                            // status text.
                            if ((textStatus.Length > 4) && (textRetorno.Length <= 4))
                            {
                                writer.WriteLine(textStatus);
                            }
                            if (textProgresso.Length > 4)
                            {
                                writer.WriteLine(textProgresso);
                            }
                            if (textInformacoes.Length > 4)
                            {
                                writer.WriteLine(textInformacoes);
                            }
                            if (textErros.Length > 4)
                            {
                                writer.WriteLine(textErros);
                            }
                            if (textNumSerie.Length > 4)
                            {
                                writer.WriteLine(textNumSerie);
                            }
                            if (textNomeModelo.Length > 4)
                            {
                                writer.WriteLine(textNomeModelo);
                            }
                            if (textVersaoFENVARIA.Length > 4)
                            {
                                writer.WriteLine(textVersaoFENVARIA);
                            }

                            // Adds blank lines after each appended block so successive snapshots
                            // stay apart.
                            if (Comunicador.Instance.ModoWebIncremental)
                            {
                                writer.WriteLine(Environment.NewLine + Environment.NewLine + Environment.NewLine);
                            }

                            writer.Close();
                        }
                    }
                }//try
                catch
                {
                    houveAlteracao = true;
                    return false;
                }//catch
            }
            return true;
        }

        /// <summary>
        /// Decides from the ACL whether the current Windows user may write. Only rules that carry a
        /// Write bit and apply to the user, directly or through a group, count. Any such Deny rule
        /// gives false at once; otherwise a matching Allow gives true. Errors while reading the ACL
        /// also give false.
        /// </summary>
        private static bool PermissaoEscrita(String diretorio)
        {
            try
            {
                FileSystemSecurity security;
                if (File.Exists(diretorio))
                {
                    security = File.GetAccessControl(diretorio);
                }
                else
                {
                    security = Directory.GetAccessControl(diretorio);
                }

                // Reads both explicit and inherited rules. Identities that cannot be translated to
                // account names come back as SID strings, which the S-1- branch below handles.
                var rules = security.GetAccessRules(true, true, typeof(NTAccount));

                var currentuser = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                bool result = false;
                foreach (FileSystemAccessRule rule in rules)
                {
                    if (0 == (rule.FileSystemRights &
                        FileSystemRights.Write))
                        continue;

                    if (rule.IdentityReference.Value.StartsWith("S-1-"))
                    {
                        var sid = new SecurityIdentifier(rule.IdentityReference.Value);
                            if (!currentuser.IsInRole(sid))
                                continue;
                    }
                    else
                    {
                        if (!currentuser.IsInRole(rule.IdentityReference.Value))
                            continue;
                    }

                    if (rule.AccessControlType == AccessControlType.Deny)
                        return false;
                    if (rule.AccessControlType == AccessControlType.Allow)
                        result = true;
                }
                return result;
            }
            catch
            {
                return false;
            }
        }
    }
}
