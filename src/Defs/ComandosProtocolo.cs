namespace NORDARIX.Defs
{
    /// <summary>
    /// Comandos de resposta do REP que diferem do comando enviado (ProtocoloDefs 0x50-0x57).
    /// </summary>
    static class ComandosProtocolo
    {
        public const byte COMANDO_RESPOSTA_ERR_PACOTE_INVALIDO = 0x57;
        public const byte COMANDO_RESPOSTA_ERR_COMANDO_INVALIDO = 0x51;
        public const byte COMANDO_RESPOSTA_ERR_PARAMETRO_INVALIDO = 0x52;
        public const byte COMANDO_RESPOSTA_ERR_LOGIN_NAO_EFETUADO = 0x53;
        public const byte COMANDO_RESPOSTA_ERR_MRP = 0x54;
        public const byte COMANDO_RESPOSTA_ERR_MTCHEIA = 0x55;

        /// <summary>
        /// Replies the caller sends again (authentication and crypto errors of the clock).
        /// </summary>
        public const byte COMANDO_DADOS_FUNCIONARIO = 0x50;
        public const byte COMANDO_DADOS_GENERICO = 0x56;
    }
}
