using System;

namespace NORDARIX.Modelo
{
   /// <summary>
   /// Configurações dos leitores do REP.
   /// </summary>
    class ConfigLeitores
    {
        /// <summary>
        /// Armazena se o teclado do REP está habilitado.
        /// </summary>
        private Boolean habilitaTeclado;

        /// <summary>
        /// Armazena se o leitor de proximidade(Free Scan) está habilitado.
        /// </summary>
        private Boolean freeScan;

        /// <summary>
        /// Armazena o tipo de codificação do cracha.
        /// </summary>
        private byte tipoCodificacaoCracha;

        /// <summary>
        /// Armazena a mascara do cracha. O cracha armazenado tem 12 dígitos; esta máscara informa quantos caracteres devem ser lidos.
        /// </summary>
        private String mascaraCracha;

        /// <summary>
        /// This flag and FreeScan are sent to the device as a single byte, 1 or 0.
        /// </summary>
        public Boolean HabilitaTeclado
        {
            get { return habilitaTeclado; }
            set { habilitaTeclado = value; }
        }

        public Boolean FreeScan
        {
            get { return freeScan; }
            set { freeScan = value; }
        }

        public byte TipoCodificacaoCracha
        {
            get { return tipoCodificacaoCracha; }
            set { tipoCodificacaoCracha = value; }
        }

        /// <summary>
        /// When the readers packet is built, this is left-padded with '0' to 12 characters and read
        /// as hexadecimal pairs. It must hold only hex digits, and null throws there.
        /// </summary>
        public String MascaraCracha
        {
            get { return mascaraCracha; }
            set { mascaraCracha = value; }
        }
    }
}
