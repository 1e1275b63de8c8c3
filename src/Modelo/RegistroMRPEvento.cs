/*
 * Builds fixed-width text lines for two record kinds: type 5 for employee records and type 6 for
 * events. Each override clears the inherited linha, appends its fields and returns
 * base.GetLinhaAFD().
 */
using System;

namespace NORDARIX.Modelo
{
    class RegistroMRPFuncionario : RegistroMRP
    {
        #region Propriedades
        public char Operacao { get; set; }

        public string PIS { get; set; }

        public string CPFResponsavel { get; set; }

        public string Identificacao { get; set; }

        public string Nome { get; set; }

        #endregion

        #region Métodos públicos
        public override string GetLinhaAFD()
        {
            linha = "";

            linha += String.Format("{0:d9}", NSR);
            linha += "5";

            linha += String.Format("{0:ddMMyyyyHHmm}", DataHoraGravacao);

            linha += Operacao;
            // PadLeft and PadRight only widen, so longer values pass whole and lengthen the line.
            // At full width the type 5 line is 9+1+12+1+12+52+4+11 = 102 characters.
            linha += PIS.PadLeft(12,'0');
            linha += Nome.PadRight(52, ' ');
            linha += Identificacao.PadLeft(4, '0');
            // Padding to 12 and then dropping the first character yields 11 characters for inputs
            // of up to 12 characters. For example, "123" becomes "00000000123".
            linha += CPFResponsavel.PadLeft(12, '0').Substring(1,11);
            
            
            return base.GetLinhaAFD();

        }



        #endregion

    }
    #region Registro do tipo Evento
    /// <summary>
    /// Registro de Evento dentro do MRP.
    /// </summary>
    class RegistroMRPEventoSensivel : RegistroMRP
    {
        #region Propriedades
        /// <summary>
        /// Informa o tipo de Evento ocorrido.
        /// </summary>
        public string TipoEvento { get; set; }

        #endregion

        #region Métodos públicos
        public override string GetLinhaAFD()
        {
            linha = "";

            linha += String.Format("{0:d9}", NSR);
            linha += "6";
            linha += String.Format("{0:ddMMyyyyHHmm}", DataHoraGravacao);
            // TipoEvento is appended without padding, so its length alone sets the line's width
            // after the first 22 characters.
            linha += TipoEvento;

            return base.GetLinhaAFD();
        }

        #endregion
    }
    #endregion
}
