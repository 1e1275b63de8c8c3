using NORDARIX.Protocolo;

namespace NORDARIX.Defs
{
    /// <summary>
    /// Comandos de resposta do REP que diferem do comando enviado (ProtocoloDefs 0x50-0x57).
    /// </summary>
    static class ComandosProtocolo
    {
        public const byte COMANDO_RESPOSTA_ERR_PACOTE_INVALIDO = ProtocoloDefs.MRP_CMD_ERRO_CRC;
        public const byte COMANDO_RESPOSTA_ERR_COMANDO_INVALIDO = ProtocoloDefs.COMANDO_CMD_INVALIDO;
        public const byte COMANDO_RESPOSTA_ERR_PARAMETRO_INVALIDO = ProtocoloDefs.COMANDO_PARAM_INVALIDO;
        public const byte COMANDO_RESPOSTA_ERR_LOGIN_NAO_EFETUADO = ProtocoloDefs.COMANDO_LOGIN_NAO_EFETUADO;
        public const byte COMANDO_RESPOSTA_ERR_MRP = ProtocoloDefs.COMANDO_ERRO_MRP;
        public const byte COMANDO_RESPOSTA_ERR_MTCHEIA = ProtocoloDefs.COMANDO_MT_CHEIA;

        /// <summary>
        /// Replies the caller sends again (authentication and crypto errors of the clock).
        /// </summary>
        public const byte COMANDO_DADOS_FUNCIONARIO = ProtocoloDefs.COMANDO_ERRO_AUTENTICACAO;
        public const byte COMANDO_DADOS_GENERICO = ProtocoloDefs.COMANDO_ERRO_CRYPTO;
    }
}
