/*
 * Talks to the device over TCP in request-and-reply fashion. Conectar opens the socket under its
 * own timeout and then waits for a greeting packet; EnviarRequisicao writes a request and waits
 * for the reply. Both waits go through AguardarResposta, which feeds received bytes one at a time
 * into a fresh PacoteResposta kept in a field, and that field is what the callers return. Conectar
 * must succeed before EnviarRequisicao, because streamDados is only set there.
 */
using System;
using System.Net.Sockets;
using System.Diagnostics;
using System.Threading;
using System.Net.NetworkInformation;

using NORDARIX.Exceptions;
using NORDARIX.Protocolo;


namespace NORDARIX.NET
{
    class ClienteTCP
    {
        /// <summary>
        /// Each Conectar call creates a new client; Desconectar does not reset this field.
        /// </summary>
        TcpClient cliente;

        PacoteResposta pacoteResposta;

        /// <summary>
        /// Stream da conexão TCP.
        /// </summary>
        NetworkStream streamDados;

        /// <summary>
        /// Armazena temporariamente os bytes recebidos na última aguardada a resposta do REP.
        /// </summary>
        byte[] bufferDebug;

        /// <summary>
        /// Aguarda a resposta do REP após um comando.
        /// </summary>
        /// <param name="timeOut"></param>
        /// <returns></returns>
        bool AguardarResposta(int timeOut)
        {
            // Both debug records start empty for each wait, and bufferDebug grows by one byte for
            // each byte read.
            bufferDebug = new byte[0];
            string strDebug = String.Empty;

            try
            {
                try
                {
                    pacoteResposta = new PacoteResposta();
                    Stopwatch stopWatch = Stopwatch.StartNew();
                    // Polls without sleeping until timeOut milliseconds pass or a whole packet is
                    // parsed. A timeOut of 0 or less skips the loop and returns false.
                    while (stopWatch.ElapsedMilliseconds < timeOut && !pacoteResposta.PacoteRecebido)
                    {
                        // Drains whatever is buffered before checking the clock again, but stops
                        // at the end of a packet so any later bytes stay in the stream for the
                        // next wait.
                        while (streamDados.DataAvailable && !pacoteResposta.PacoteRecebido)
                        {
                            byte b = (byte)streamDados.ReadByte();
                            pacoteResposta.TratarDadoRecebido(b, true);
                            Array.Resize<byte>(ref bufferDebug, bufferDebug.Length + 1);
                            bufferDebug[bufferDebug.Length - 1] = b;
                            // Each byte is logged as two lowercase hex digits, so the bytes 10 and
                            // 255 read "0aff".
                            strDebug += b.ToString("x2");
                        }
                    }

                    return pacoteResposta.PacoteRecebido;
                }
                finally
                {
                    // Runs on success, timeout and exception alike, so the received bytes are
                    // logged even when parsing fails.
                    if (Comunicador.Instance.Configuracoes.DebugAtivo)
                        Comunicador.Instance.LogEventos.AdicionarInformacao("<< " + strDebug);
                }
            }
            catch (Exception)
            {
                // Any exception while reading or parsing is swallowed and reported as false, the
                // same as a timeout.
                if (Comunicador.Instance.Configuracoes.DebugAtivo)
                    Comunicador.Instance.LogEventos.AdicionarInformacao("Analisar AguardarResposta.");
                return false;
            }
        }

        public PacoteResposta Conectar(string ip, int porta, double timeOutConexao, int timeOutSaudacao)
        {

            cliente = new TcpClient();
            cliente.ReceiveBufferSize = 16128;
            //Criando a conexão
            IAsyncResult testeConexao = cliente.BeginConnect(ip, porta, null, null);
            WaitHandle testeWH = testeConexao.AsyncWaitHandle;
            try {
                // Waits at most timeOutConexao milliseconds for the connection. On expiry the
                // client is closed and a TCPTimeoutException is thrown; the catch below closes the
                // client again and rethrows the exception.
                if (!testeConexao.AsyncWaitHandle.WaitOne(TimeSpan.FromMilliseconds(timeOutConexao), false))  {
                    cliente.Close();
                    throw new NORDARIX.Exceptions.TCPTimeoutException();
                }
                // EndConnect raises any connection error that BeginConnect recorded, and the catch
                // below closes the client before passing it on.
                cliente.EndConnect(testeConexao);
            } catch {
                // A refused or failed connection closes the client too.
                cliente.Close();
                throw;
            } finally {
                testeWH.Close();
            }
                

            streamDados = cliente.GetStream();

            //Aguarda a mensagem de OK do Relógio
            if (!AguardarResposta(timeOutSaudacao))
            {
                // A missing greeting also closes the client and surfaces as a TCPTimeoutException,
                // just like a connect timeout.
                cliente.Close();
                throw new NORDARIX.Exceptions.TCPTimeoutException();
            }

            return pacoteResposta;
        }

        /// <summary>
        /// Throws NullReferenceException if Conectar was never called.
        /// </summary>
        public void Desconectar()
        {
            cliente.Close();
        }

        /// <summary>
        /// Only reports that a client object exists, so it stays true after Desconectar or a failed
        /// Conectar.
        /// </summary>
        public bool Conectado()
        {
            return (cliente != null);
        }

        /// <summary>
        /// Checks run in order: timeout, then CRC, then command. A reply with a different command
        /// is mapped to the exception for its error code. Employee-data and generic-data replies
        /// are returned as valid answers, and any other command throws
        /// PacoteDadosInvalidosException carrying that command.
        /// </summary>
        public PacoteResposta EnviarRequisicao(NORDARIX.Protocolo.Pacote requisicao, int timeOut)
        {
            byte[] bytes = requisicao.GetBufferPacote();

            streamDados.Write(bytes, 0, bytes.Length);

            if (!AguardarResposta(timeOut))
            {
                if (Comunicador.Instance.Configuracoes.DebugAtivo)
                    Comunicador.Instance.LogEventos.AdicionarInformacao("<< (time out)");

                throw new NORDARIX.Exceptions.TCPTimeoutException();
            }

            // A CRC failure reports POS_COMMAND as the position.
            if (!pacoteResposta.ValidarCRC())
                throw new PacoteDadosInvalidosException(PosicoesProtocolo.POS_COMMAND);

            //Valida o pacote de resposta
            if (pacoteResposta.Comando != requisicao.Comando)
            {
                switch (pacoteResposta.Comando)
                {
                    case NORDARIX.Defs.ComandosProtocolo.COMANDO_RESPOSTA_ERR_PACOTE_INVALIDO:
                        throw new PacoteInvalidoException();
                    case NORDARIX.Defs.ComandosProtocolo.COMANDO_RESPOSTA_ERR_COMANDO_INVALIDO:
                        throw new ComandoInvalidoException();
                    case NORDARIX.Defs.ComandosProtocolo.COMANDO_RESPOSTA_ERR_PARAMETRO_INVALIDO:
                        throw new ParametroInvalidoException();
                    case NORDARIX.Defs.ComandosProtocolo.COMANDO_RESPOSTA_ERR_LOGIN_NAO_EFETUADO:
                        throw new LoginNaoEfetuadoException();
                    case NORDARIX.Defs.ComandosProtocolo.COMANDO_RESPOSTA_ERR_MRP:
                        throw new ErroMRPException();
                    case NORDARIX.Defs.ComandosProtocolo.COMANDO_RESPOSTA_ERR_MTCHEIA:
                        throw new MTCheiaException();
                    case NORDARIX.Defs.ComandosProtocolo.COMANDO_DADOS_FUNCIONARIO:
						//continua
						return pacoteResposta;
                    case NORDARIX.Defs.ComandosProtocolo.COMANDO_DADOS_GENERICO:
						//continua
                        return pacoteResposta;
                    default:
                        throw new PacoteDadosInvalidosException(pacoteResposta.Comando);
                }
            }
            return pacoteResposta;

        }

     
        private void EnviarDadosConexao()
        {

            Byte[] bufferEnviar = new Byte[2];

				string dados = string.Format("NOME DO COMPUTADOR: {0}",Environment.MachineName);

			bufferEnviar[0] = Convert.ToByte('[');
			bufferEnviar[1] = Convert.ToByte('C'); //C para computador

            Array.Resize<byte>(ref bufferEnviar, bufferEnviar.Length + dados.Length);
				System.Array.Copy(System.Text.Encoding.ASCII.GetBytes(dados), 0, bufferEnviar, 2, dados.Length);
            Array.Resize<byte>(ref bufferEnviar, bufferEnviar.Length + 2);
            bufferEnviar[bufferEnviar.Length - 2] = 0;
            bufferEnviar[bufferEnviar.Length - 1] = Convert.ToByte(']');

            streamDados.Write(bufferEnviar, 0, bufferEnviar.Length);
        }
    }
}
