using System;


namespace NORDARIX.Protocolo
{
   /// <summary>
   /// Definicoes gerais dos protocolos dos módulos MRP e MT 
   /// </summary>
   static class ProtocoloDefs
   {
      #region Código interno de retorno das funcoes [0,255] 
        //|           0000 0000           |

      public const Byte RETORNO_OK = 0x00;
      /// <summary>
      /// Internal return codes fit in one byte, 0 to 255; note that 0x10 is hexadecimal, so it is
      /// 16.
      /// </summary>
      public const Byte RETORNO_ERRO_MRP = 0x02;
      public const Byte RETORNO_MRP_CHEIA = 0x03;
      public const Byte RETORNO_MT_CHEIA = 0x04;

      public const Byte RETORNO_FUNC_NAO_CADASTRADO = 0x05;
      public const Byte RETORNO_EMP_NAO_CADASTRADO = 0x06;
      public const Byte RETORNO_DATA_HORA_INVALIDA = 0x07;
      public const Byte RETORNO_NS_JA_GRAVADO = 0x08;
      public const Byte RETORNO_ERRO_LEITOR_BIO = 0x09;

      public const Byte RETORNO_CRC_PACOTEINVALIDO = 0x10;

      //Tamanhos dos registros que serao gravados na memoria do MT
      public const int SIZE_OF_TEMPREGADOR = 264;
      public const int SIZE_OF_TFUNCIONARIO = 75;

      #endregion

      #region Código de erro para instrução [80,99]   
      //|           0101 0000           |

      /// <summary>
      /// Erro na autenticacao para executar um comando no MRP
      /// </summary>
      public const byte COMANDO_ERRO_AUTENTICACAO = 0x50;

      /// <summary>
      /// Comando inválido
      /// </summary>
      public const byte COMANDO_CMD_INVALIDO = 0x51;

      /// <summary>
      /// Erro do parametro de um comando
      /// </summary>
      public const byte COMANDO_PARAM_INVALIDO = 0x52;

      /// <summary>
      /// Login não efetuado
      /// </summary>
      public const byte COMANDO_LOGIN_NAO_EFETUADO = 0x53;

      /// <summary>
      /// Erro no módulo MRP
      /// </summary>
      public const byte COMANDO_ERRO_MRP = 0x54;

      /// <summary>
      /// Memoria do módulo MT Cheia : Não é permitido
      /// cadastrar mais funcionarios, empregadores.
      /// </summary>
      public const byte COMANDO_MT_CHEIA = 0x55;

      /// <summary>
      /// Erro no processo de geração da chave AES
      /// </summary>
      public const byte COMANDO_ERRO_CRYPTO = 0x56;

      /// <summary>
      /// Erro CRC no comando enviado ao módulo MRP
      /// </summary>
      public const byte MRP_CMD_ERRO_CRC = 0x57;

      #endregion

      #region Código do retorno do Módulo MRP
      //|           0001 0000         |

      /// <summary>
      /// Módulo MRP não localizado
      /// </summary>
      public const int RET_MRP_MODULO = 0x100;

      /// <summary>
      /// Módulo MRP não responde
      /// </summary>
      public const int RET_MRP_NAO_RESPONDE = 0x101;

      /// <summary>
      /// Comando MRP inválido
      /// </summary>
      public const int RET_MRP_CMD_INVALIDO = 0x102;

      /// <summary>
      /// Erro CRC na comunicação do MRP
      /// </summary>  
      public const int RET_MRP_ERRO_CRC = 0x103;

      /// <summary>
      /// Erro no módulo MRP
      /// </summary>
      public const int RET_MRP_ERRO = 0x104;

      /// <summary>
      /// Modulo MRP não est localizado
      /// no endereço do modulo MRP anterior
      /// à secao atual.
      /// </summary>
      public const int RET_MRP_MODULO_NAO_EXISTE_PROXIMO = 0x105;

      /// <summary>
      /// Memoria MRP do Módulo está cheia
      /// </summary>
      public const int RET_MRP_CHEIA = 0x106;

      /// <summary>
      /// Data e/ou Hora Inválida
      /// </summary>
      public const int RET_MRP_DATA_INVALIDA = 0x107;


      #endregion

      #region Código de retorno da função do módulo MT
      //|           0010 0000           |

      /// <summary>
      /// Módulo MT não localizado
      /// </summary>
      public const int RET_MT_MODULO = 0x400;

      /// <summary>
      /// Empregador não cadastrado
      /// </summary>
      public const int RET_MT_EMP_NAO_CAD = 0x401;

      /// <summary>
      /// Empregador já cadastrado
      /// </summary>
      public const int RET_MT_EMP_JA_CAD = 0x402;

      /// <summary>
      /// Memoria MT cheia
      /// </summary>
      public const int RET_MT_CHEIA = 0x403;

      /// <summary>
      /// Funcionario não cadastrado
      /// </summary>
      public const int RET_MT_FUNC_NAO_CAD = 0x404;

      /// <summary>
      /// Quantidade de digitais do
      /// funcionario excedida
      /// </summary>
      public const int RET_MT_QTD_DIG_FUNC_EXCEDIDA = 0x405;

      /// <summary>
      /// Tipo de memoria inválida no MT
      /// </summary>
      public const int RET_MT_ERRO_TIPO_MEMORIA = 0x406;

      /// <summary>
      /// Tamanho de pagina inválida
      /// </summary>
      public const int RET_MT_ERRO_TAM_PAGINA = 0x407;

      public const int RET_MT_ERRO_NS_JA_GRAVADO = 0x408;
      #endregion

      #region Código de retorno de segurança e funções em geral
      //|           0100 0000           |

      /// <summary>
      /// Erro no retorno do Protocolo 
      /// </summary>
      public const int RET_PROTOCOLO = 0x700;

      /// <summary>
      /// Senha inválida
      /// </summary>
      public const int RET_PROTOCOLO_SENHA_INVALIDA = 0x701;

      /// <summary>
      /// Numero de tentativas de senha excedida
      /// </summary>
      public const int RET_PROTOCOLO_NUMEROTENTATIVAS_EXCEDIDA = 0x704;
      #endregion

      #region Códigos de retorno para operações em responsável

      /// <summary>
      /// Retorno genérico
      /// </summary>
      public const int RET_RESPONSAVEL = 0x900;

      /// <summary>
      /// Não pode adicionar novo responsável
      /// </summary>
      public const int RET_RESPONSAVEL_MAXIMO_PERMITIDO = 0x901;

      /// <summary>
      /// Nenhum responsável cadastrado
      /// </summary>
      public const int RET_RESPONSAVEL_NAO_CADASTRADO = 0x902;

      /// <summary>
      /// Nenhum responsável localizado usando os parâmetros informados
      /// </summary>
      public const int RET_RESPONSAVEL_NAO_LOCALIZADO = 0x903;

      /// <summary>
      /// O CPF do responsável já foi cadastrado
      /// </summary>
      public const int RET_RESPONSAVEL_CPF_JACADASTRADO = 0x904;

      /// <summary>
      /// A Senha usada pelo responsável já foi cadastrada
      /// </summary>
      public const int RET_RESPONSAVEL_SENHA_JACADASTRADA = 0x905;

      /// <summary>
      /// A biometria do responsável já foi cadastrada.
      /// </summary>
      public const int RET_RESPONSAVEL_IDBIO_JACADASTRADO = 0x906;

      #endregion

   }
}

namespace NORDARIX.Protocolo
{
   /// <summary>
   /// Posições dos campos dentro de um pacote do protocolo.
   /// </summary>
   static class PosicoesProtocolo
   {
      public const short POS_COMMAND = 1;
   }

   /// <summary>
   /// Códigos de comando do protocolo e tamanho do registro de digital na memória do REP.
   /// </summary>
   enum emConstantes
   {
      LOGIN = 1,
      LER_DIGITAIS = 0x22,
      OBTER_CHAVE_PUBLICA = 0x23,
      SET_DIGITAL_FUNC = 0x24,
      SET_DIGITAL_RESP = 0x25,
      TAMANHO_REGISTRO_DIGITAL = 500
   }
}
