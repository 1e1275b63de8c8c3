/*
 * Declares the communicator operations: capturing fingerprints, splitting concatenated templates,
 * starting biometric management with serial number, password, CPF, IP and port, and listing,
 * reading, deleting and writing a user's templates keyed by PIS. Each method returns an int, and
 * any data comes back through out parameters.
 */
using System;
using System.Collections.Generic;

using System.Runtime.InteropServices;

namespace NORDARIX.ActiveX
{
    public interface IComunicador
    {
        int Capturar1Digital(IntPtr HandlePIC, int timeOutSeg, out string template);

        int CapturarDigitais(out string[] templatesIndividuias);

        int ConverterParaTemplateIndividual(string templatesConcatenados, out string[] templatesIndividuias);

        int InicializarGerenciamentoBio(string numeroSerie,
                                        string senha,
                                        string CPF,
                                        string IP, 
                                        string porta);

        int ListarUsuariosBiometria([Out] out KeyValuePair<string, string>[] Lista_PIS_QuantBiometrias);

        int LerTemplatesUsuario(string PISUsuario, [Out] out string[] templatesIndividuias);

        int ExcluirTemplatesUsuario(string PISUsuario);

        /// <summary>
        /// The template array is marshalled as a SAFEARRAY so that COM callers can pass it.
        /// </summary>
        int GravarTemplatesUsuario(string PISUsuario, 
                                   [MarshalAs(UnmanagedType.SafeArray)]string[] templatesIndividuias);
    }
}
