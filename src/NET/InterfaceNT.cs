using System;
using NORDARIX.Protocolo;
using NORDARIX.Defs;
using NORDARIX.ExportacaoDados;
using System.IO.Ports;
using NORDARIX.Operacoes;
using System.Windows.Forms;


namespace NORDARIX.NET
{
    /// <summary>
    /// Classe que contém os métodos para conexão e de troca de dados entre o sistema e o equipamento
    /// </summary>
    public static class InterfaceNT
    {

        #region Atributos

        /// <summary>
        /// Reply timeout in milliseconds for every request sent through the TCP client.
        /// </summary>
        private const int TIMEOUT_RESPOSTA = 7000;
        /// <summary>
        /// Shared by all callers; it is recreated lazily after FecharConexao or Desconectar drops
        /// it, so one connection exists per process.
        /// </summary>
        private static ClienteTCP clienteTCPObj = null;
        private static NORDARIX.Modelo.InfoREP infoEquipamento = null;

        #endregion

        #region Propriedades

        private static ClienteTCP ClienteTCP
        {
            get
            {
                if (clienteTCPObj == null)
                {
                    clienteTCPObj = new ClienteTCP();
                }
                return InterfaceNT.clienteTCPObj;
            }
        }

        public static NORDARIX.Modelo.InfoREP InfoEquipamento
        {
            get
            {
                if (infoEquipamento == null)
                {
                    infoEquipamento = new Modelo.InfoREP();
                }
                return InterfaceNT.infoEquipamento;
            }
        }


        #endregion

        #region Métodos

        /// <summary>
        /// Método que cria a conexão com o equipamento
        /// </summary>
        /// <returns>0 caso seja possível realizar a comunicação ou o código de retorno em caso de erro</returns>
        public static int Conectar()
        {
            string enderecoIP = Comunicador.Instance.Parametros.EnderecoIP;
            string porta = Comunicador.Instance.Parametros.PortaComunicacao;
            Int32 porta_inteiro;
            string senha = Comunicador.Instance.Parametros.SenhaDados;
            string cpf = Comunicador.Instance.Parametros.CPF;

            try
            {
                //Se o ip não foi informado tenta localizar o IP do dispositivo
                if (String.IsNullOrEmpty(enderecoIP))
                {                   
                    PITCP pitcp = new NORDARIX.NET.PITCP();
                    PITCPInfo pitcpInfo;
                    // Searches for up to 2 seconds when no IP is configured; the serial from the
                    // parameters selects the device.
                    if (!pitcp.LocalizarREP(2000, Comunicador.Instance.Parametros.NumeroSerie, out pitcpInfo))
                    {
                        return RetornoDefs.ERRO_COMUNICADOR_REP_NAO_ENCONTRADO;
                    }
                    enderecoIP = pitcpInfo.IP;
                }
                //Identifica a porta para realizar a comunicação
                if (!Int32.TryParse(porta, out porta_inteiro) || porta_inteiro < 1)
                {
                    porta_inteiro = 5151;
                }


                //Cria o pacote de login e envia ao equipamento
                Pacote pacoteLogin;

                // The login packet is built before connecting but sent only after the greeting is
                // checked.
                pacoteLogin = FactoryPacotes.GetPacoteLogin(senha, cpf);
               
                

                PacoteResposta pacoteRespostaSaudacao;
                // The device speaks first; the greeting must be read before any request is sent.
                pacoteRespostaSaudacao = ClienteTCP.Conectar(enderecoIP, porta_inteiro, 7000d, TIMEOUT_RESPOSTA);

                // A greeting that fails its CRC is rejected before its contents are parsed.
                if (!pacoteRespostaSaudacao.ValidarCRC())
                {
                    Comunicador.Instance.LogEventos.AdicionarErro("O pacote de saudação enviado pelo equipamento é inválido.");
                    FecharConexao();
                    return RetornoDefs.ERRO_PACOTE_REC_INVALIDO;
                }

                infoEquipamento = Modelo.FactoryModelo.getInfoREP(pacoteRespostaSaudacao);

                PacoteResposta pacoteRespostaLogin = ClienteTCP.EnviarRequisicao(pacoteLogin, TIMEOUT_RESPOSTA);
                // Login succeeds only with exactly two data bytes reading 0 as a little-endian
                // Int16. Any other length is treated as a failure, and fewer than two bytes makes
                // ToInt16 throw, which reaches the catch below.
                if (pacoteRespostaLogin.Dados.Length != 2 || BitConverter.ToInt16(pacoteRespostaLogin.Dados, 0) != 0)
                {
                    if(BitConverter.ToInt16(pacoteRespostaLogin.Dados, 0) == ProtocoloDefs.RET_PROTOCOLO_SENHA_INVALIDA)
                    { 
                        Comunicador.Instance.LogEventos.AdicionarErro("A senha informada para comunicação com o equipamento é inválida.");
                        FecharConexao();
                        return RetornoDefs.ERRO_LOGIN_SENHA_INVALIDA;
                    }
                    else if (BitConverter.ToInt16(pacoteRespostaLogin.Dados, 0) == ProtocoloDefs.RET_PROTOCOLO_NUMEROTENTATIVAS_EXCEDIDA)
                    {
                        Comunicador.Instance.LogEventos.AdicionarErro("O número de tentativas consecutivas de login foi excedido.");
                        FecharConexao();
                        return RetornoDefs.ERRO_LOGIN_NUMEROTENTATIVAS;
                    }
                    else
                    {
                        Comunicador.Instance.LogEventos.AdicionarErro(String.Format("Erro {0} ao realizar a conexão.", BitConverter.ToInt16(pacoteRespostaLogin.Dados, 0)));
                        FecharConexao();
                        return RetornoDefs.ERRO;
                    }
                }

                // The serial is checked after login, against the greeting's serial, so a different
                // device at the configured IP is refused. Every refusal closes the connection.
                if (!Comunicador.Instance.Parametros.NumeroSerie.Equals(infoEquipamento.NumeroSerie))
                {
                    Comunicador.Instance.LogEventos.AdicionarErro("O número de série do equipamento não confere.");
                    FecharConexao();
                    return RetornoDefs.ERRO_NUMERO_SERIE;
                }
                else
                {
                    Comunicador.Instance.LogEventos.AdicionarAlerta(String.Format("Conexão estabelecida em {0}", enderecoIP));
                }
                
                


                return RetornoDefs.RETORNO_OK;
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de estabelecer conexão com o equipamento.", ex);
                // Logged and then rethrown, so the caller gets both the log entry and the
                // exception.
                throw ex;
            }

        }

        /// <summary>
        ///  Método que fecha a conexão com o equipamento
        /// </summary>
        internal static void FecharConexao()
        {
            ClienteTCP.Desconectar();
            // Dropping the reference makes the next use create a fresh client.
            clienteTCPObj = null;
        }


        /// <summary>
        ///  Método que termina a conexão com o equipamento
        /// </summary>
        public static void Desconectar()
        {
            try
            {   
                Pacote pacote = FactoryPacotes.GetPacoteLogout();
                // Tags the packet before sending, as EnviarRequisicao does for every request.
                FactoryPacotes.GetTagPacote(pacote);             

                ClienteTCP.EnviarRequisicao(pacote, TIMEOUT_RESPOSTA);
                ClienteTCP.Desconectar();
                clienteTCPObj = null;

            }
            catch (Exception ex)
            {
                // Disconnect also runs on failure so a failed logout does not leave the socket
                // open.
                ClienteTCP.Desconectar();
                clienteTCPObj = null;
                throw ex;
            }
        }

        /// <summary>
        /// Método que envia e resseve os pacotes referente as operações no equipamento
        /// </summary>
        /// <param name="pacote">Pacote a ser enviado</param>
        /// <returns>Pacote de resposta recebido</returns>
        public static PacoteResposta EnviarRequisicao(Pacote pacote)
        {
            try
            {              
                // Every request is tagged here first, so callers pass untagged packets.
                FactoryPacotes.GetTagPacote(pacote);
                return ClienteTCP.EnviarRequisicao(pacote, TIMEOUT_RESPOSTA);
            }
            catch (Exception ex)
            {
                Comunicador.Instance.LogEventos.AdicionarExcecao("Ocorreu um erro na tentativa de estabelecer conexão com o equipamento.", ex);
                throw ex;
            }
        }

        #endregion       

    }
}
