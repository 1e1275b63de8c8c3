/*
 * Holds registration data as public fields: REP number, CPF or CNPJ with its type, expiry and
 * registration flags, a day count and dates.
 */
using System;

namespace NORDARIX.Registro
{
    public class InfoRegistro
    {
        public string NumeroREP;
        public string CPFCNPJ;
        public int TipoIdentificador;
        public bool Expirado;
        public bool Registrado;
        public int QuantidadeDias;
        public DateTime DataIniAcesso;
        public DateTime DataFimTrial;
        public DateTime UltimaAcesso;

    }
}
