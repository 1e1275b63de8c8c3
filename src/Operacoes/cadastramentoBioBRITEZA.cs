using NORDARIX.Defs;
using NORDARIX.Exceptions;
using NORDARIX.Utilitarios;
using System;
using UCBioBSP;
using UCBioBSP.Virdi;


namespace NORDARIX.Operacoes
{
	/// <summary>
	/// Captures up to five fingerprint templates through the UCBioBSP reader.
	/// </summary>
	internal class cadastramentoBioBRITEZA
	{
		public cadastramentoBioBRITEZA()
		{
			// Caps the SDK enrolment screen at five fingers, which matches the limit on the split
			// below.
			UCBioBSP.Telas.Cadastro.numMaxCadastroDigitais = 5;

		}

        /// <summary>
        /// On success, returns 0 with one Base64 string per 499-byte template. The array stays
        /// empty when the decoded data is not a multiple of 499. Once the device is open, every
        /// return calls UCBioAPI_Terminate.
        /// </summary>
        public unsafe int CapturarDigitais(out string[] templatesIndividuias, bool utilizaInterface, nint HandlePIC = default(nint), int timeOutSeg = 120)
        {
            uint numDevices = 0;
            templatesIndividuias = new string[0];
            short deviceName = 0;
            VirdiDefinicoes.ucbioapi_deviceinfoex deviceInfoEx = new VirdiDefinicoes.ucbioapi_deviceinfoex();


            if (MetodosExportados.UCBioAPI_EnumerateDevice(0, &numDevices, &deviceName, &deviceInfoEx) != 0)
            {
                // o dispositivo não foi encontrado
                return RetornoDefs.ERRO_LEITOR_BIO_USB_NAO_ENCONTRADO;
            }

            if (MetodosExportados.UCBioAPI_OpenDevice(0, 0) != 0)
            {
                // o dispositivo não foi aberto
                return RetornoDefs.ERRO_FALHA_CONECTAR_LEITOR_BIO_USB;
            }

            uint captureHandle = 0;
            uint resultado = 0;
            
            if (utilizaInterface)
            {
                // utiliza a janela padrão da SDK, caso chame a rotina de EnrollAPI
                if ( MetodosExportados.UCBioAPI_Enroll(0, &resultado, &captureHandle, &resultado, 0, null, new VirdiDefinicoes.WINDOW_OPTION()) != 0)
                {
                    // erro durante a operação de captura da digital
                    MetodosExportados.UCBioAPI_Terminate(0);
                    return RetornoDefs.ERRO_NENHUMA_DIGITAL_CAPTURADA;
                }
            }
            else
            {
                VirdiDefinicoes.WINDOW_OPTION windowoption = new VirdiDefinicoes.WINDOW_OPTION();
                windowoption.FingerWnd = HandlePIC;
                if (MetodosExportados.UCBioAPI_Capture(0, 0, &captureHandle, timeOutSeg, &resultado, &windowoption) != 0)
                {
                    // erro durante a operação de captura da digital
                    MetodosExportados.UCBioAPI_Terminate(0);
                    return RetornoDefs.ERRO_NENHUMA_DIGITAL_CAPTURADA;
                }
            }

            VirdiDefinicoes.FIR_TEXTENCODE_ex fir = new VirdiDefinicoes.FIR_TEXTENCODE_ex();
            if (MetodosExportados.UCBioAPI_GetTextFIRFromHandle(captureHandle, &fir, 0) != 0)
            {
                MetodosExportados.UCBioAPI_Terminate(0);
                return RetornoDefs.ERRO_FALHA_AO_GERAR_DIGITAL;
            }
            String strFinger = System.Runtime.InteropServices.Marshal.PtrToStringUni((IntPtr)fir.TextFIR);
            // converte a digital de Base64 para Binário
            byte[] tpl = Convert.FromBase64String(strFinger);
            // The decoded FIR is treated as consecutive 499-byte templates. Example: 1497 bytes
            // give 3 templates, and anything beyond 5 is dropped.
            if (tpl.Length % 499 == 0)
            {
                int quantidadeTemplates = tpl.Length / 499;
                if (quantidadeTemplates > 5)
                    quantidadeTemplates = 5;
                templatesIndividuias = new string[quantidadeTemplates];
                // One buffer is reused for all templates; each is encoded right after it is
                // copied, so earlier strings are not affected.
                byte[] tplArray = new byte[499];
                for (int i = 0; i < quantidadeTemplates; i++)
                {
                    Array.Copy(tpl, i * 499, tplArray, 0, 499);
                    templatesIndividuias[i] = Convert.ToBase64String(tplArray);
                }
            }
            
            MetodosExportados.UCBioAPI_Terminate(0);
            return 0;
        }
	}
}
