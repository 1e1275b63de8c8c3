namespace NORDARIX
{
    /// <summary>
    /// Parâmetros informados pelo programa chamador em Comunicador.Inicializar. Os textos começam
    /// vazios, nunca nulos.
    /// </summary>
    public class ComunicadorParams
    {
        /// <summary>
        /// Número de série do REP, com 17 dígitos.
        /// </summary>
        public string NumeroSerie { get; set; } = "";

        /// <summary>
        /// Senha de comunicação (dados) do REP.
        /// </summary>
        public string SenhaDados { get; set; } = "";

        /// <summary>
        /// CPF do responsável que efetua o login no REP.
        /// </summary>
        public string CPF { get; set; } = "";

        /// <summary>
        /// Endereço IP do REP; vazio localiza o REP na rede pelo número de série.
        /// </summary>
        public string EnderecoIP { get; set; } = "";

        /// <summary>
        /// Porta TCP do REP; um valor inválido usa 5151.
        /// </summary>
        public string PortaComunicacao { get; set; } = "";

        /// <summary>
        /// Pasta do arquivo de log.
        /// </summary>
        public string CaminhoLog { get; set; } = "";

        /// <summary>
        /// Atualização por pen drive em vez da rede.
        /// </summary>
        public bool ModoUSB { get; set; }

        /// <summary>
        /// Executa sem janela e sem mensagens.
        /// </summary>
        public bool ModoOculto { get; set; }

        /// <summary>
        /// Exporta textos, progresso e retorno para saida.prv em CaminhoWeb.
        /// </summary>
        public bool ModoWeb { get; set; }

        /// <summary>
        /// Pasta do arquivo saida.prv do modo web.
        /// </summary>
        public string CaminhoWeb { get; set; } = "";

        /// <summary>
        /// A coleta acrescenta ao arquivo AFD existente.
        /// </summary>
        public bool ModoIncremental { get; set; }

        /// <summary>
        /// Pasta dos arquivos de atualização, ou arquivo da lista de funcionários e das digitais.
        /// </summary>
        public string CaminhoArquivo { get; set; } = "";

        /// <summary>
        /// Pasta onde os arquivos AFD são gravados.
        /// </summary>
        public string CaminhoColeta { get; set; } = "";

        public string TimeOut { get; set; } = "";

        /// <summary>
        /// Gerenciamento biométrico: "b" backup, "r" restore, outro valor abre a tela.
        /// </summary>
        public string DadoExtra { get; set; } = "";
    }
}
