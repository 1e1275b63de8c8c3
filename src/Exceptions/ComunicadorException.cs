/*
 * Defines the exceptions raised for failures in talking to the equipment. A base type carries a
 * message and, optionally, an inner exception. Each of the seven subclasses has only a
 * parameterless constructor that fixes one Portuguese message: response timeout, invalid packet,
 * rejected command, rejected parameter, login not done, MRP error or full working memory. A single
 * catch of ComunicadorException therefore covers all of them.
 */
using System;

namespace NORDARIX.Exceptions
{
    /// <summary>
    /// Derives from ApplicationException, and both constructors pass their arguments straight to
    /// it.
    /// </summary>
    class ComunicadorException : ApplicationException
    {
        public ComunicadorException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying failure available as InnerException.
        /// </summary>
        public ComunicadorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    /// <summary>
    /// Derives from ComunicadorException, not from TimeoutException or SocketException, so a catch
    /// for those types does not see it.
    /// </summary>
    class TCPTimeoutException : ComunicadorException
    {
        public TCPTimeoutException()
            : base("O tempo limite para recepção da resposta do equipamento expirou.")
        {
        }
    }

    class PacoteInvalidoException : ComunicadorException
    {
        public PacoteInvalidoException()
            : base("O REP não pode processar a requisição pois o pacote recebido é inválido.")
        {
        }
    }

    class ComandoInvalidoException : ComunicadorException
    {
        /// <summary>
        /// The message tells the user to check the equipment's lock state first.
        /// </summary>
        public ComandoInvalidoException()
            : base("O comando não foi reconhecido pelo equipamento ou este não pode ser executado no modo atual do equipamento.\r\nVerifique se o equipamento está bloqueado. Caso não esteja, verifique se o comando solicitado pode ser executado com o equipamento desbloqueado.")
        {
        }
    }
    class ParametroInvalidoException : ComunicadorException
    {
        public ParametroInvalidoException()
            : base("O valor informado para o parâmetro não foi aceito pelo equipamento.")
        {
        }
    }
    class LoginNaoEfetuadoException : ComunicadorException
    {
        public LoginNaoEfetuadoException()
            : base("O login não foi efetuado no equipamento.")
        {
        }
    }

    class ErroMRPException : ComunicadorException
    {
        public ErroMRPException()
            : base("Erro de MRP.")
        {
        }
    }

    class MTCheiaException : ComunicadorException
    {
        public MTCheiaException()
            : base("Memória de trabalho cheia!")
        {
        }
    }
}
