using System;

namespace NORDARIX.Modelo {

    /// <summary>
    /// Parâmetros mínimos de um modelo de REP
    /// </summary>
    internal class ConfigModelo {
        /// <summary>
        /// Badge and biometric readers are stored as raw bytes, so any value from 0 to 255 is
        /// accepted.
        /// </summary>
        private byte leitorCracha;
        private byte leitorBiometrico;
        private bool habilitarNT;
        private string nomeModelo;
        private UInt16 numMaxFuncionarios;

        /// <summary>
        /// Nome do modelo
        /// </summary>
        public string NomeModelo {
            get { return nomeModelo; }
            set { nomeModelo = value; }
        }

        /// <summary>
        /// Leitor de cracha
        /// </summary>
        public byte LeitorCracha {
            get { return leitorCracha; }
            set { leitorCracha = value; }
        }

        /// <summary>
        /// Leitor biométrico
        /// </summary>
        public byte LeitorBiometrico {
            get { return leitorBiometrico; }
            set { leitorBiometrico = value; }
        }

        /// <summary>
        /// Habilita NT 030
        /// </summary>
        public bool HabilitarNT {
            get { return habilitarNT; }
            set { habilitarNT = value; }
        }
        /// <summary>
        /// Maximum number of employees, limited by its type to 0 through 65535.
        /// </summary>
        public UInt16 NumMaxFuncionarios {
            get { return numMaxFuncionarios; }
            set { numMaxFuncionarios = value; }
        }
    }
}
