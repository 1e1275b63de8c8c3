using System;

namespace NORDARIX.LogEventos {

    /// <summary>
    /// Define uma exceção gerada pelo objeto de registro de log
    /// </summary>
    /// <remarks>Esse tipo de exceção não retornam um código que apontem a operação que a gerou</remarks>
    public class LogException : ApplicationException {

        /// <summary>
        /// Construtor default
        /// </summary>
        public LogException() { }

        /// <summary>
        /// Construtor que permite a passagem de uma mensagem
        /// </summary>
        public LogException(string message) : base(message) { }
    }
}
