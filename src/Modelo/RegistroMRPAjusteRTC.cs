/*
 * Record of a clock adjustment, type "4". Its AFD line is the 9-digit NSR, the type digit, both
 * times as ddMMyyyyHHmm and an 11-character CPF, followed by the base CRC.
 */
using System;

namespace NORDARIX.Modelo
{
    class RegistroMRPAjusteRTC : RegistroMRP
    {
        public DateTime DataHoraAjustada
        {
            get;
            set;
        }

        public String CPFResponsavel
        {
            get;
            set;
        }

        public override String GetLinhaAFD()
        {
            // Reset so the base does not append a second CRC on repeated calls.
            this.linha = "";
            this.linha += String.Format("{0:d9}", NSR);
            this.linha += "4"; //Formato do registro de ajuste de rtc
            this.linha += String.Format("{0:ddMMyyyyHHmm}", DataHoraGravacao);
            this.linha += String.Format("{0:ddMMyyyyHHmm}", DataHoraAjustada);
            // Keeps the last 11 characters of inputs up to 12 long, e.g. "123" becomes
            // "00000000123".
            this.linha += CPFResponsavel.PadLeft(12, '0').Substring(1, 11);

            return base.GetLinhaAFD();
        }
    }
}
