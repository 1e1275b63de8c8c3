/*
 * Writes timestamped messages to one log file that stays open between calls. A Mutex lets only one
 * thread write at a time. ConfigurarLog must run first; until then every message is dropped. Each
 * Adicionar* method goes through GravarInfoLog, which reopens the stream through VerificarArquivo,
 * empties it when it grows past the size limit, and writes the text as UTF-16.
 * RetornarConteudoArquivo briefly swaps the write stream for a read stream and then restores
 * append mode.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Threading;
using System.Diagnostics;

namespace NORDARIX.LogEventos
{
    public class Log
    {
        /// <summary>
        /// The limit in bytes is tamanhoArquivoMB times this value. The default of 5 MB gives
        /// 5,242,880 bytes.
        /// </summary>
        private const int totalbytespormega = 1048576;

        private string caminhoNomeLog;
        private FileStream fileLog;
        /// <summary>
        /// This Mutex has no name, so it only orders threads inside this process around fileLog.
        /// </summary>
        private Mutex mtx;

        private bool modoDebug;
        private bool logInicializado;
        /// <summary>
        /// ConfigurarLog keeps this default when it is given zero or a negative size.
        /// </summary>
        private int tamanhoArquivoMB = 5;


        public Log()
        {
            mtx = new Mutex();
        }
        /// <summary>
        /// The finalizer is the only place in this class that closes the stream when the object
        /// goes away.
        /// </summary>
        ~Log()
        {
            if (fileLog != null)
            {
                fileLog.Close();
            }
        }

        public String ObterCaminhoLog()
        {
            return caminhoNomeLog;
        }

        /// <summary>
        /// forceCreate empties the existing file (Truncate needs the file to exist). Otherwise an
        /// existing file is opened for appending, and a missing one is created through
        /// OpenOrCreate. readFile opens the existing file for reading and ignores forceCreate. The
        /// write modes use FileShare.ReadWrite, so other processes can still open the file.
        /// </summary>
        private void CriarAbrirArquivo(bool forceCreate, bool readFile)
        {
            try
            {
                // Closes the current stream first so only one handle to the log is open at a time.
                // The field is cleared, so a failed reopen is tried again on the next write.
                if (fileLog != null)
                {
                    fileLog.Close();
                    fileLog = null;
                }

                String path = Path.GetDirectoryName(caminhoNomeLog);
                if (String.IsNullOrEmpty(caminhoNomeLog) || !Directory.Exists(path))
                {
                    throw new LogException("O objeto de log não foi corretamente iniciado.");
                }

                if (readFile)
                {
                    fileLog = new FileStream(caminhoNomeLog, FileMode.Open);
                }
                else
                {
                    if (File.Exists(caminhoNomeLog) && !forceCreate)
                    {
                        fileLog = new FileStream(caminhoNomeLog, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                    }
                    else if (forceCreate)
                    {
                        fileLog = new FileStream(caminhoNomeLog, FileMode.Truncate, FileAccess.Write, FileShare.ReadWrite);
                    }
                    else
                    {
                        fileLog = new FileStream(caminhoNomeLog, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Throws ArgumentException when the directory is missing or the name has no extension.
        /// logInicializado is set only after the file has been opened, so a failed open leaves
        /// logging off. Calling it again changes the path and options and closes the previous
        /// stream first.
        /// </summary>
        public void ConfigurarLog(String caminhoNomeLog, int tamanhoArquivoMB, bool modoDebug = false)
        {
            if (tamanhoArquivoMB > 0)
            {
                this.tamanhoArquivoMB = tamanhoArquivoMB;
            }

            if (!Directory.Exists(Path.GetDirectoryName(caminhoNomeLog)))
            {
                throw new ArgumentException("Diretório inexistente.", "NomeCaminhoLog");
            }
            String extensao = Path.GetExtension(caminhoNomeLog);
            if (extensao == "")
            {
                throw new ArgumentException("O arquivo informado esta inválido.", "NomeCaminhoLog");
            }

            this.caminhoNomeLog = caminhoNomeLog;
            this.modoDebug = modoDebug;

            try
            {
                CriarAbrirArquivo(false, false);
                logInicializado = true;
            }
            catch
            {
                throw;
            }
        }

        public void AdicionarInformacao(String informacao)
        {
            GravarInfoLog(informacao, TipoMensagem.Info, null);
        }

        public void AdicionarAlerta(String alerta)
        {
            GravarInfoLog(alerta, TipoMensagem.Alerta, null);
        }

        public void AdicionarErro(String erro)
        {
            GravarInfoLog(erro, TipoMensagem.Erro, null);
        }

        public void AdicionarExcecao(String excecao, Exception objetoExcecao)
        {
            GravarInfoLog(excecao, TipoMensagem.Excecao, objetoExcecao);
        }

        public void AdicionarMensagem(String mensagem)
        {
            GravarInfoLog(mensagem, TipoMensagem.None, null);
        }
        /// <summary>
        /// Each byte is added as two uppercase hex digits followed by a dot. For example, "RX" with
        /// bytes 0x0A and 0xFF logs "RX 0A.FF.".
        /// </summary>
        public void AdicionarMensagemBuffer(String mensagem, byte[] buffer)
        {
            string strConteudo = mensagem + " ";
            foreach (byte caractere in buffer)
            {
                strConteudo += String.Format("{0:X2}.", caractere);
            }
            AdicionarMensagem(strConteudo);
        }

        /// <summary>
        /// The entry is just a line break. If the file already has content, the separator line
        /// still comes before it.
        /// </summary>
        public void AdicionarEspaco()
        {
            GravarInfoLog("", TipoMensagem.Espaco, null);
        }

        /// <summary>
        /// Replaces the contents of arrConteudo with every line of the file. A null array throws
        /// only after the read stream has been opened, and the finally still restores the write
        /// stream.
        /// </summary>
        public void RetornarConteudoArquivo(ArrayList arrConteudo)
        {
            try
            {
                mtx.WaitOne();
                // The writer stream is swapped for a read stream; the finally restores append mode
                // and releases the mutex even when the file cannot be read or the argument is
                // invalid.
                try
                {
                    CriarAbrirArquivo(false, true);
                    if (arrConteudo == null)
                    {
                        throw new ArgumentException("O array informado esta inválido.", "arrConteudo");
                    }

                    String linha = "";
                    arrConteudo.Clear();

                    StreamReader strReader = new StreamReader(this.fileLog);
                    while (linha != null)
                    {
                        linha = strReader.ReadLine();
                        if (linha != null)
                        {
                            arrConteudo.Add(linha);
                        }
                    }
                }
                finally
                {
                    try
                    {
                        CriarAbrirArquivo(false, false);
                    }
                    finally
                    {
                        mtx.ReleaseMutex();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// The stream is reopened before every write. A file larger than the limit (CompareTo &gt;
        /// 0, so strictly larger) is emptied, which removes all earlier entries. If the file was
        /// deleted while a stream is still held, nothing is reopened and the write goes to the old
        /// handle.
        /// </summary>
        private void VerificarArquivo()
        {
            long tamanhoBytes = 0;

            tamanhoBytes = (tamanhoArquivoMB*totalbytespormega);

            if (File.Exists(caminhoNomeLog) || fileLog == null)
            {
                if (fileLog != null && fileLog.Length.CompareTo(tamanhoBytes) > 0)
                {
                    CriarAbrirArquivo(true, false);
                }
                else
                {
                    CriarAbrirArquivo(false, false);
                }
            }
        }
        /// <summary>
        /// The Mutex is taken before the initialization check, so the early return also passes
        /// through the finally that releases it. Exceptions from opening or writing reach the
        /// caller.
        /// </summary>
        private void GravarInfoLog(String mensagem, TipoMensagem tipoMensagem, Exception excecao)
        {            
            String msgGravada = "";
            String pilhaDebug = "";

            mtx.WaitOne();
            try
            {
                // Before ConfigurarLog every message is silently dropped.
                if (!logInicializado)
                {
                    return;
                }
                try
                {
                    VerificarArquivo();
                    pilhaDebug = System.DateTime.Now.ToString("yyyy-dd-MM HH:mm:ss:fff"); ;

                    // Every type except Espaco writes "<timestamp> TAG - message". None leaves the
                    // tag empty, so it gives "<timestamp>  - message".
                    switch (tipoMensagem)
                    {
                        case TipoMensagem.Espaco:
                            msgGravada = "\r\n";
                            break;
                        case TipoMensagem.None:
                            msgGravada = String.Format("<{0}> {1} - {2}", pilhaDebug, "", mensagem);
                            break;
                        case TipoMensagem.Info:
                            msgGravada = String.Format("<{0}> {1} - {2}", pilhaDebug, "INFO", mensagem);
                            break;
                        case TipoMensagem.Alerta:
                            msgGravada = String.Format("<{0}> {1} - {2}", pilhaDebug, "ALERTA", mensagem);
                            break;
                        case TipoMensagem.Erro:
                            msgGravada = String.Format("<{0}> {1} - {2}", pilhaDebug, "ERRO", mensagem);
                            break;
                        case TipoMensagem.Excecao:
                            msgGravada = String.Format("<{0}> {1} - {2}", pilhaDebug, "EXCEÇÃO", mensagem);
                            // Skips this frame, so frame 0 is AdicionarExcecao and frame 1 the
                            // method that logs the exception.
                            StackTrace stackTrace = new StackTrace(1, true);
                            StackFrame[] stackFrame = stackTrace.GetFrames();
                            foreach (StackFrame stackPilha in stackFrame)
                            {
                                if (pilhaDebug != "")
                                {
                                    pilhaDebug += " - " + "\r\n";
                                }
                                pilhaDebug += stackPilha.GetMethod();
                            }
                            if (excecao != null)
                            {
                                // Frame 1 of this trace is the method that called
                                // AdicionarExcecao. The debug trail in pilhaDebug starts with the
                                // timestamp and then lists each frame's method, separated by " - "
                                // and a line break.
                                msgGravada += String.Format("\r\nFunção: {0} \r\nTipo: {1} \r\nMensagem: {2}", stackTrace.GetFrame(1).GetMethod().Name, excecao.GetType().FullName, excecao.Message);
                            }
                            msgGravada += String.Format("\r\nDebug: {0} ", pilhaDebug);
                            break;
                    }

                    //Gravando pilha de debug para todos os casos caso esteja em modo debug (exceessão ja foi feito anteriormente)
                    if (modoDebug && tipoMensagem != TipoMensagem.Excecao)
                    {
                        // In debug mode the other types also get the trace, joined with " - " and
                        // no line breaks. It comes after the same timestamp, and this includes
                        // Espaco.
                        StackTrace stackTrace = new StackTrace(1, true);
                        StackFrame[] stackFrame = stackTrace.GetFrames();
                        foreach (StackFrame stackPilha in stackFrame)
                        {
                            if (pilhaDebug != "")
                            {
                                pilhaDebug += " - ";
                            }
                            pilhaDebug += stackPilha.GetMethod();
                        }
                        
                         msgGravada += String.Format("\r\nDebug: {0} ", pilhaDebug);
                    }

                    if (fileLog.CanWrite)
                    {
                        // The StreamWriter is flushed but not closed, so fileLog stays open for
                        // the next call. The separator is added only when the file already has
                        // content, so the first entry after creation or truncation has none.
                        StreamWriter stream = new StreamWriter(fileLog, Encoding.Unicode);
                        if (fileLog.Length > 0)
                        {
                            msgGravada = "\r\n----------------------------------------------------------------------------------------------------------------------\r\n" + msgGravada;
                        }
                        stream.Write(msgGravada);
                        stream.Flush();
                    }
                    else
                    {
                        throw new LogException("Não foi permitido efetuar gravações no arquivo de Log.");
                    }
                }
                catch
                {
                    throw;
                }
            }
            finally
            {
                mtx.ReleaseMutex();
            }
        }
    }
}
