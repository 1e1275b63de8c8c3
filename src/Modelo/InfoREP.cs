using System;

namespace NORDARIX.Modelo
{
    /// <summary>
    /// Informações do REP
    /// </summary>
    public class InfoREP
    {
        /// <summary>
        /// Numero de serie do REP
        /// </summary>
        public String NumeroSerie { get; set; }

        /// <summary>
        /// Versão do firmware do REP
        /// </summary>
        public String VersaoFirmware { get; set; }

        /// <summary>
        /// Data/hora do REP
        /// </summary>
        public DateTime DataHora { get; set; }

        /// <summary>
        /// Chave publica do REP
        /// </summary>
        internal byte[] ChavePublicaREP { get; set; }

        /// <summary>
        /// Retorna as informações do REP
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // One field per CRLF-separated line. Date and time use the current culture's short
            // patterns, and null strings print as empty.
            return "Número de Série: " + NumeroSerie + "\r\nVersão do Firmware: " + VersaoFirmware + "\r\nData/Hora: " + DataHora.ToShortDateString() + " " + DataHora.ToShortTimeString();
        }
    }
}
