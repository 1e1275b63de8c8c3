/*
 * Numeric codes for equipment memory settings: yes/no flags, behaviour when memory is full or
 * after a timeout, reader type, badge code type and badge reader selection.
 */
using System;

namespace NORDARIX.Defs
{
    static class ValorConfiguracaoMemoria
    {
        public const int LAYOUT_PADRAOEQUIPAMENTO = 1;

        public const int VALOR_SIM = 1;
        public const int VALOR_NAO = 0;
 
        //Valor 1 na configuracao da memoria identifica o bloqueio para eventos
        public const Int32 MEMORIACHEIA_NAOREGISTRAR = 0;
        public const Int32 MEMORIACHEIA_BLOQUEAR = 1;
        public const Int32 MEMORIACHEIA_SOBRESCREVER = 2;

        public const Int32 APOSTIMEOUT_LIBERAR = 0;
        public const Int32 APOSTIMEOUT_BLOQUEAR = 1;

        public const Int32 TIPOLEITOR_INFRAVERMELHO = 0;
        public const Int32 TIPOLEITOR_PROXIMIDADE = 1;

        public const Int32 TIPOCODIGOCRACHA_25 = 0;
        public const Int32 TIPOCODIGOCRACHA_39 = 1; 
        public const Int32 TIPOCODIGOCRACHA_25C = 2;
        public const Int32 TIPOCODIGOCRACHA_ABA = 3;
        public const Int32 TIPOCODIGOCRACHA_WI = 4;

        /// <summary>
        /// Byte forms of the yes/no values, for fields stored as single bytes instead of Int32.
        /// </summary>
        public const Byte VALOR_BIT_SIM = 1;
        public const Byte VALOR_BIT_NAO = 0;

        /// <summary>
        /// This scale runs 0 to 3, and AMBOS = 3 equals INFRAVERMELHO | PROXIMIDADE (1 | 2).
        /// TIPOLEITOR numbers the same two readers 0 and 1, so the two scales can't be swapped.
        /// </summary>
        public const Int32 LEITORCRACHA_NENHUM = 0;
        public const Int32 LEITORCRACHA_INFRAVERMELHO = 1;
        public const Int32 LEITORCRACHA_PROXIMIDADE = 2;
        public const Int32 LEITORCRACHA_AMBOS = 3;
    }
}
