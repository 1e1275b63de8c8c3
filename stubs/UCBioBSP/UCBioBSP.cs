// STAND-IN: not the USB fingerprint reader's SDK. It replaces that SDK (a device driver that
// cannot be had here) with only the members that Operacoes/cadastramentoBioBRITEZA.cs calls. There
// is no reader: a "capture" reads the FIR text file named by the environment variable UCBIOBSP_FIR,
// one FIR (Base64) per line. With no such file there is no device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UCBioBSP.Telas
{
    public static class Cadastro
    {
        /// <summary>
        /// How many fingerprints the enrolment keeps at most.
        /// </summary>
        public static int numMaxCadastroDigitais = 10;
    }
}

namespace UCBioBSP.Virdi
{
    public static class VirdiDefinicoes
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct ucbioapi_deviceinfoex
        {
            public uint DeviceID;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct WINDOW_OPTION
        {
            public nint FingerWnd;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct FIR_TEXTENCODE_ex
        {
            /// <summary>
            /// UTF-16 text of the FIR, valid until UCBioAPI_Terminate.
            /// </summary>
            public nint TextFIR;
        }
    }

    /// <summary>
    /// The SDK's functions; 0 is success.
    /// </summary>
    public static unsafe class MetodosExportados
    {
        public const int UCBioAPIERROR_NONE = 0;
        public const int UCBioAPIERROR_DEVICE_NOT_FOUND = 0x101;
        public const int UCBioAPIERROR_CAPTURE_FAILED = 0x201;
        public const int UCBioAPIERROR_INVALID_HANDLE = 0x202;

        private static readonly List<string> capturas = new List<string>();
        private static readonly List<IntPtr> textos = new List<IntPtr>();

        private static string[] LerArquivoFIR()
        {
            string arquivo = Environment.GetEnvironmentVariable("UCBIOBSP_FIR");
            if (string.IsNullOrEmpty(arquivo) || !File.Exists(arquivo))
                return null;
            List<string> firs = new List<string>();
            foreach (string linha in File.ReadAllLines(arquivo))
                if (linha.Trim().Length > 0)
                    firs.Add(linha.Trim());
            return firs.ToArray();
        }

        public static int UCBioAPI_EnumerateDevice(int hHandle, uint* numDevices, short* deviceName, VirdiDefinicoes.ucbioapi_deviceinfoex* deviceInfoEx)
        {
            *numDevices = 0;
            if (LerArquivoFIR() == null)
                return UCBioAPIERROR_DEVICE_NOT_FOUND;
            *numDevices = 1;
            *deviceName = 1;
            deviceInfoEx->DeviceID = 1;
            return UCBioAPIERROR_NONE;
        }

        public static int UCBioAPI_OpenDevice(int hHandle, int deviceId)
        {
            return LerArquivoFIR() == null ? UCBioAPIERROR_DEVICE_NOT_FOUND : UCBioAPIERROR_NONE;
        }

        private static uint GuardarCaptura(string fir)
        {
            capturas.Add(fir);
            return (uint)capturas.Count;
        }

        /// <summary>
        /// Captures one fingerprint: the file's first FIR.
        /// </summary>
        public static int UCBioAPI_Capture(int hHandle, int purpose, uint* capturedFIR, int timeout, uint* auditData, VirdiDefinicoes.WINDOW_OPTION* windowOption)
        {
            string[] firs = LerArquivoFIR();
            if (firs == null)
                return UCBioAPIERROR_DEVICE_NOT_FOUND;
            if (firs.Length == 0)
                return UCBioAPIERROR_CAPTURE_FAILED;
            *capturedFIR = GuardarCaptura(firs[0]);
            return UCBioAPIERROR_NONE;
        }

        /// <summary>
        /// Enrols the file's fingerprints, at most Cadastro.numMaxCadastroDigitais of them, as one
        /// FIR holding their templates one after the other.
        /// </summary>
        public static int UCBioAPI_Enroll(int hHandle, uint* storedTemplate, uint* newTemplate, uint* auditData, int timeout, void* payload, VirdiDefinicoes.WINDOW_OPTION windowOption)
        {
            string[] firs = LerArquivoFIR();
            if (firs == null)
                return UCBioAPIERROR_DEVICE_NOT_FOUND;
            if (firs.Length == 0)
                return UCBioAPIERROR_CAPTURE_FAILED;
            List<byte> dados = new List<byte>();
            for (int i = 0; i < firs.Length && i < Telas.Cadastro.numMaxCadastroDigitais; i++)
                dados.AddRange(Convert.FromBase64String(firs[i]));
            *newTemplate = GuardarCaptura(Convert.ToBase64String(dados.ToArray()));
            return UCBioAPIERROR_NONE;
        }

        public static int UCBioAPI_GetTextFIRFromHandle(uint hFIR, VirdiDefinicoes.FIR_TEXTENCODE_ex* textFIR, int isWideChar)
        {
            if (hFIR < 1 || hFIR > capturas.Count)
                return UCBioAPIERROR_INVALID_HANDLE;
            IntPtr texto = Marshal.StringToHGlobalUni(capturas[(int)hFIR - 1]);
            textos.Add(texto);
            textFIR->TextFIR = texto;
            return UCBioAPIERROR_NONE;
        }

        public static int UCBioAPI_Terminate(int hHandle)
        {
            foreach (IntPtr texto in textos)
                Marshal.FreeHGlobal(texto);
            textos.Clear();
            capturas.Clear();
            return UCBioAPIERROR_NONE;
        }
    }
}
