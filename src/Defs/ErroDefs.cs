/*
 * Names the communicator's return codes after RetornoDefs constants. Also holds the codes passed
 * with progress and status texts, which web mode exports next to each text.
 */
namespace NORDARIX.Defs
{
    /// <summary>
    /// Códigos de retorno do comunicador e códigos das mensagens enviadas com os textos.
    /// </summary>
    public static class ErroDefs
    {
        /// <summary>
        /// Returned by AjusteDataHora and Coleta for any caught exception, and sent as the code of
        /// exception messages in ExibirMensagemErro.
        /// </summary>
        public const int COMUNICADOR_ERRO = RetornoDefs.ERRO_COMUNICADOR_ERRO_GERAL;
        public const int ERR_REP_JA_INICIADO = RetornoDefs.ERRO_COMUNICADOR_JA_INICIADO;
        public const int ERR_REP_NAO_INICIADO = RetornoDefs.ERRO_COMUNICADOR_NAO_INICIADO;
        public const int ERR_REP_ARQUIVO_LOG = RetornoDefs.ERRO_COMUNICADOR_CONFIG_LOG;
        public const int ERR_REP_ARQUIVO_CONFIG = RetornoDefs.ERRO_COMUNICADOR_CONFIG_FILE;
        public const int ERR_DIR_WEB_INVALIDO = RetornoDefs.ERRO_DIRETORIOINVALIDO;
        public const int ERR_CRIACAO_ARQUIVO = RetornoDefs.ERRO_GRAVARARQUIVOXML;
        public const int ERR_DEMO_STREAMVIAREDE = RetornoDefs.ERRO_SINC_STREAM_INVALIDO;

        // Códigos das mensagens
        public const int ERR_COLETANDO_DATAHORA = 0x4045;
        public const int ERR_OPERACAO_CANCELADA = 0x4030;
        public const int ERR_DEBUG = 0x4116;
        public const int ERR_COLETANDO_FUNCIONARIOS = 0x4128;
        /// <summary>
        /// Sent with "Aguarde..." at the start of AjusteDataHora and Coleta.
        /// </summary>
        public const int ERR_ESPERA_COMANDO = 0x4130;
        public const int ERR_EXPORTACAO_REALIZADA = 0x4212;
    }
}
