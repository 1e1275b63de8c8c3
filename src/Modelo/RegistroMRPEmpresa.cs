using System;

namespace NORDARIX.Modelo
{
    /// <summary>
    /// Registro de Inclusão ou Alteração do Empregador na Memória do REP.
    /// </summary>
    class RegistroMRPEmpresa : RegistroMRP
    {
        #region Propriedades
        /// <summary>
        /// Tipo de Empregador.
        ///	 Segue o padrão:
        /// 1 - CPF
        /// 2 - CNPJ
        /// 3 - /CEI/
        /// </summary>
        public char TipoIdentificador { get; set; }

        /// <summary>
        /// CPF do responsável que efetuou a operação 
        /// </summary>
        public string CPFResponsavel { get; set; }

        /// <summary>
        /// CPF/CNPJ do empregador ou outro identificador.
        /// </summary>
        public string CPFCNPJ { get; set; }

        /// <summary>
        /// CEI do empregador.
        /// </summary>
        public string CEI { get; set; }

        /// <summary>
        /// Razão Social do empregador.
        /// </summary>
        public string RazaoSocial { get; set; }

        /// <summary>
        /// Logradouro onde o REP é instalado.
        /// </summary>
        public string LocalPrestacao { get; set; }

        #endregion

        #region Métodos públicos
        /// <summary>
        /// Builds a type 2 fixed-width line: 9 + 1 + 12 + 11 + 1 + 14 + 12 + 150 + 100 = 310
        /// characters when every field fits. Padding never truncates, so a longer value lengthens
        /// the line, and a null field throws.
        /// </summary>
        public override string GetLinhaAFD()
        {
            linha = "";

            linha += String.Format("{0:d9}", NSR);
            linha += "2";
            linha += String.Format("{0:ddMMyyyyHHmm}", DataHoraGravacao);
            // Padding to 12 and dropping the first character keeps 11 digits: "123" becomes
            // "00000000123". A 12-character value loses its first digit.
            linha += CPFResponsavel.PadLeft(12, '0').Substring(1,11);
            linha += TipoIdentificador;
            linha += CPFCNPJ.PadLeft(14, '0');
            linha += CEI.PadLeft(12, '0');
            linha += RazaoSocial.PadRight(150, ' ');
            linha += LocalPrestacao.PadRight(100, ' ');

            return base.GetLinhaAFD();

        }
        #endregion

    }
}
