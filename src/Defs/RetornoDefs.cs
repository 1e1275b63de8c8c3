/*
 * Holds the integer status codes used across the program, such as the RETORNO_OK and
 * ERRO_COMUNICADOR_ERRO_GERAL values that ColetaUSB.ExecutarOperacao returns. RETORNO_OK (0) and
 * ERRO (5) are mutable static fields, not constants, so they cannot appear in switch case labels
 * or attribute arguments. Every other member is a const. The hexadecimal codes are grouped by
 * their second hex digit, from 0x51xx through 0x58xx.
 */
namespace NORDARIX.Defs
{
    /// <summary>
    /// Classe com todas as definições de retornos possíveis para o NORDARIX
    /// </summary>
    public static class RetornoDefs
    {
        /// <summary>
        /// Retorno OK
        /// </summary>
        public static int RETORNO_OK = 0;

        /// <summary>
        /// Erro Generido
        /// </summary>
        public static int ERRO = 5;

        /// <summary>
        /// Retorno cancelado
        /// </summary>
        public const int RETORNO_CANCELADO = 1;


        #region Erro Comunicador - Delphi Definição

      // Erro geral
      public const int ERRO_COMUNICADOR_ERRO_GERAL = 0x5100;
        // O comunicador já foi iniciado
        public const int ERRO_COMUNICADOR_JA_INICIADO = 0x5101;
        // O comunicador não foi iniciado
        public const int ERRO_COMUNICADOR_NAO_INICIADO = 0x5102;
        // Erro ao abrir arquivo de configuração de Log
        public const int ERRO_COMUNICADOR_CONFIG_LOG = 0x5103;
      // Erro ao abrir arquivo de configuração do comunicador.
        public const int ERRO_COMUNICADOR_CONFIG_FILE = 0x5104;
        // Relógio de ponto não encontrado.
        public const int ERRO_COMUNICADOR_REP_NAO_ENCONTRADO = 0x5105;


        /// <summary>
        /// The 0x52 block starts at 0x5200, as do the 0x53 and 0x54 blocks, while the 0x55 to 0x58
        /// blocks start at 0x__01. A new code should take the next unused value inside its own
        /// block.
        /// </summary>
        public const int ERRO_PACOTE_REC_INVALIDO = 0x5200;
        public const int ERRO_LOGIN_SENHA_INVALIDA = 0x5201;
        public const int ERRO_NUMERO_SERIE = 0x5202;
        public const int ERRO_EMP_NAO_CADASTRADA = 0x5203;
        public const int ERRO_LOGIN_NUMEROTENTATIVAS = 0x5204;

        public const int ERRO_DIRETORIOINVALIDO = 0x5300;
        public const int ERRO_GRAVARARQUIVOXML = 0x5301;
        public const int ERRO_LERARQUIVOXML = 0x5302;

        /// <summary>
        /// These literals are hexadecimal, so 0x5309, 0x5310, 0x5320 and 0x5330 are 9, 16, 32 and
        /// 48 above 0x5300, not a decimal series. 0x5331 sits one above 0x5330.
        /// </summary>
        public const int ERRO_AT_PENDRIVE = 0x5309;
        public const int ERRO_AT_REDE = 0x5310;
        public const int ERRO_AT_EMPRESA = 0x5320;
        public const int ERRO_AT_FUNCIONARIO = 0x5330;
      public const int ERRO_AT_QUANT_MAX_ATINGIDO_FUNCIONARIO = 0x5331;

      public const int ERRO_SINC_STREAM_INVALIDO = 0x5400;
        public const int ERRO_SINC_ARQ_NAO_ENCONTRADO = 0x5401;

        /// <summary>
        /// The 0x55 block begins at 0x5501, and no constant here uses 0x5500.
        /// </summary>
        public const int ERRO_REGISTROEXPIRADO = 0x5501;
        public const int ERRO_REG_REPNAOINFORMADO = 0x5502;
        public const int ERRO_REG_SALVARDADOS = 0x5503;
        public const int ERRO_REG_DADOSINVALIDOS = 0x5504;
        public const int ERRO_REG_CHAVEINVALIDA = 0x5505;
        public const int ERRO_REG_LERINFO = 0x5506;

        public const int ERRO_EXECUTAR_BACKUP_DIGITAL = 0x5601;
      public const int ERRO_CARREGAR_LISTA_BACKUP_DIGITAL = 0x5602;
        public const int ERRO_EXECUTAR_RESTORE_FUNC_DIGITAL = 0x5603;
        public const int ERRO_EXECUTAR_RESTORE_RESP_DIGITAL = 0x5604;
      public const int ERRO_AO_OBTER_ULTIMO_REGISTRO_MRP = 0x5605;
      
        public const int ERRO_LEITOR_BIO_USB_NAO_ENCONTRADO = 0x5701;
        public const int ERRO_FALHA_CONECTAR_LEITOR_BIO_USB = 0x5702;
        public const int ERRO_NENHUMA_DIGITAL_CAPTURADA = 0x5703;
        public const int ERRO_FALHA_AO_GERAR_DIGITAL = 0x5704;
        public const int ERRO_LEITOR_VAZIO = 0x5705;

        public const int ERRO_NAO_PRESENTE_NA_LISTAGEM = 0x5801;
        public const int ERRO_FALHA_AO_LER_DIGITAIS = 0x5802;
        public const int ERRO_LISTAGEM_INVALIDA = 0x5803;
        public const int ERRO_PARAMETRO_INVALIDO = 0x5804;
        /// <summary>
        /// The uppercase 0X prefix is the same hexadecimal literal as 0x, so this value is 0x5805.
        /// </summary>
        public const int ERRO_FALHA_OBTER_LISTA_FUNCIONARIOS = 0X5805;

        #endregion
    }


}
