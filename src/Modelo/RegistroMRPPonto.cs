using System;

namespace NORDARIX.Modelo
{
    internal class RegistroMRPPonto : RegistroMRP
    {
        public string PIS { get; set; }

        /// <summary>
        /// Builds the type-3 record line: a 9-digit zero-padded NSR, "3", the timestamp as
        /// ddMMyyyyHHmm and the PIS left-padded with '0' to 12 characters. For example NSR 42 gives
        /// "000000042". A null PIS throws; a PIS longer than 12 is kept whole.
        /// </summary>
        public override string GetLinhaAFD()
        {
            linha = "";
            linha += String.Format("{0:d9}", NSR);  //NUMERO DO REGISTRO
            linha += "3"; //INSERIDO MARCAÇÃO
            linha += String.Format("{0:ddMMyyyyHHmm}", DataHoraGravacao);//DATA DA GERAÇÃO DO REGISTRO
            linha += PIS.PadLeft(12, '0');
            // The base class adds its own part to the line assembled here.
            return base.GetLinhaAFD();
        }

    }       
}
