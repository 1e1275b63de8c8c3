/*
 * Holds one accepted value string for a parameter, exposed as ValorValido.
 */
namespace NORDARIX.Defs
{
    internal class ValoresParametro
    {
        private string valorArquivo;
        public string ValorValido { get => valorArquivo; set => valorArquivo = value; }
    }
}
