/*
 * Declares five exception types derived from ComunicadorException, each fixing its message in the
 * constructor. Only PacoteDadosInvalidosException takes an argument, the error code shown at the
 * end of its message. Dump throws CRYPTOException when the equipment keeps answering with crypto
 * or authentication errors.
 */
namespace NORDARIX.Exceptions {
	internal class PacoteDadosInvalidosException : ComunicadorException {
		public PacoteDadosInvalidosException(short codErro) : base($"O CRC da resposta do equipamento à requisição é inválido ({codErro}).") { }
	}
	internal class PastaColetaInvalidaException : ComunicadorException {
		public PastaColetaInvalidaException() : base("A pasta informada para realização da coleta dos dados é inválida.") { }
	}
	internal class PastaArquivoBiometriaInvalidaException : ComunicadorException {
		public PastaArquivoBiometriaInvalidaException() : base("A pasta/arquivo informado para realização da operação esta inválida.") { }
	}
	internal class CRYPTOException : ComunicadorException {
		public CRYPTOException() : base("Erro ao autenticar o pacote do REP") { }
	}
	internal class ArquivoExisteException : ComunicadorException {
		public ArquivoExisteException() : base("Já existe um arquivo com o mesmo nome.") { }
	}
}
