/*
 * Holds an employer's identification data as five independent string properties with no
 * validation, and renders them as labelled text for display or logging.
 */
using System;

namespace NORDARIX.Modelo
{
    /// <summary>
    /// Representa o empregador do REP
    /// </summary>
    class Empregador
    {
        /// <summary>
        /// Kept as free text; nothing here checks it against the CPF/CNPJ or CEI values.
        /// </summary>
        private String tipoIdentificador;
        private String cpfCnpj;
        private String cei;    
        private String razaoSocial;
        private String localPrestacao;
        public const int SIZE_OF_TEMPREGADOR = 264; 

        public String CpfCnpj
        {
            get { return cpfCnpj; }
            set { cpfCnpj = value; }
        }
        public String Cei
        {
            get { return cei; }
            set { cei = value; }
        }
        public String RazaoSocial
        {
            get { return razaoSocial; }
            set { razaoSocial = value; }
        }
        public String LocalPrestacao
        {
            get { return localPrestacao; }
            set { localPrestacao = value; }
        }
        public String TipoIdentificador
        {
            get { return tipoIdentificador; }
            set { tipoIdentificador = value; }
        }

        /// <summary>
        /// Builds five "Label: value" lines joined by CRLF, the last one without a trailing break;
        /// a null field shows as an empty value, because string concatenation treats null as empty
        /// text.
        /// </summary>
        public override string ToString()
        {
            string msg = "Tipo Identificador: ";
            msg += this.tipoIdentificador + "\r\n";
            msg += "CPF/CNPJ: ";
            msg += this.cpfCnpj + "\r\n";
            msg += "CEI: ";
            msg += this.cei + "\r\n";
            msg += "Razão Social: ";
            msg += this.razaoSocial + "\r\n";
            msg += "Local Prestação: ";
            msg += this.localPrestacao;

            return msg;
        }
    }
}
