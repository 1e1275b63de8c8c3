/*
 * Describes one configuration parameter: its name, file length, default and read values, section
 * and type, plus a list of accepted values and a set of validation callbacks. AddParametro builds
 * a configured instance in one expression. AddValor then appends accepted values to the list the
 * constructor creates. ValidarParametro runs whatever validators have been subscribed through
 * OnValidaParametro.
 */
using System.Collections.Generic;

namespace NORDARIX.Defs
{
    internal class ParametrosConfiguracoes
    {
        private string nome = "";
        private int tamanhoArquivo;
        private string valorPadraoArquivo = "";
        private string valorLidoArquivo;
        /// <summary>
        /// Defaults to the same section name that AddParametro uses when no section is passed.
        /// </summary>
        private string secao = "ParametrosGerais";
        private TipoParametro tipoParametroArquivo;
        internal delegate bool ValidaParametro(string valorParametro);
        private List<ValoresParametro> valores;
        /// <summary>
        /// Subscribers are combined into one multicast delegate, so invoking it calls each in order
        /// but yields only the last handler's result.
        /// </summary>
        private ValidaParametro validadores;
        public event ValidaParametro OnValidaParametro
        {
            add => validadores += value;
            remove => validadores -= value;
        }
        /// <summary>
        /// The list is created here so that AddValor can append without any prior setup.
        /// </summary>
        public ParametrosConfiguracoes() => valores = new List<ValoresParametro>();
        public string Nome { get => nome; set => nome = value; }
        public int TamanhoArquivo { get => tamanhoArquivo; set => tamanhoArquivo = value; }
        public string ValorPadraoArquivo { get => valorPadraoArquivo; set => valorPadraoArquivo = value; }
        public string Secao { get => secao; set => secao = value; }
        public string ValorLidoArquivo { get => valorLidoArquivo; set => valorLidoArquivo = value; }
        /// <summary>
        /// With no subscribed validator this returns false, so the value is rejected rather than
        /// accepted by default.
        /// </summary>
        public bool ValidarParametro(string valorParametro) => (validadores == null) ? false : validadores.Invoke(valorParametro);
        internal TipoParametro TipoParametroArquivo { get => tipoParametroArquivo; set => tipoParametroArquivo = value; }
        public static ParametrosConfiguracoes AddParametro(string nome, int tamanhoArquivo, string valorPadraoArquivo, TipoParametro tipoParametro, string secao = "ParametrosGerais")
                => new ParametrosConfiguracoes
                {
                    Nome = nome,
                    TamanhoArquivo = tamanhoArquivo,
                    ValorPadraoArquivo = valorPadraoArquivo,
                    TipoParametroArquivo = tipoParametro,
                    Secao = secao,
                };

        /// <summary>
        /// Adds through the Valores property, so the entry lands in whichever list was last
        /// assigned there; the entry is returned for further use.
        /// </summary>
        public ValoresParametro AddValor(string valorValido, byte valorMemoria)
        {
            ValoresParametro par = new ValoresParametro();
            par.ValorValido = valorValido;
            Valores.Add(par);
            return par;
        }
        public List<ValoresParametro> Valores { get => valores; set => valores = value; }
    }
}
