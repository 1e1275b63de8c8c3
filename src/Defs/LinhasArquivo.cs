using System;
using System.Web;
using System.Collections.Generic;

namespace NORDARIX.Defs
{
    /// <summary>
    /// One page of lines from the working memory. It holds at most the line count given to the
    /// constructor, and PosicaoInicialPagina records where the page begins so it can be appended
    /// inside the file.
    /// </summary>
    class LinhasArquivo
    {
        private List<LinhaArquivo> linhaArquivo;

        private int posicaoInicialPagina;

        /// <summary>
        /// Get posiçãoInicialPagina
        /// </summary>
        public int PosicaoInicialPagina
        {
            get { return posicaoInicialPagina; }
        }

        private int totalLinhasPermitidas;

        /// <summary>
        /// Construtor
        /// </summary>
        /// <param name="totalLinhasPermitida">quantidade de linhas que uma página de MRP terá</param>
        /// <param name="posicaoMemoria">Posição que começa a próxima página, para poder ser anexada dentro do arquivo.</param>
        public LinhasArquivo(int totalLinhasPermitida, int posicaoMemoria)
        {
            posicaoInicialPagina = posicaoMemoria;
            totalLinhasPermitidas = totalLinhasPermitida;
            linhaArquivo = new List<LinhaArquivo>();
        }

        /// <summary>
        /// Pesquisar determinada posição das linhas
        /// </summary>
        public LinhaArquivo this[int indice]
        {
            get { return linhaArquivo[indice]; }
        }

        /// <summary>
        /// Adiciona uma linha
        /// </summary>
        /// <param name="valorLinha">linha para inserir</param>
        public int AdicionaLinha(String valorLinha)
        {

            //Verifica se o total de linhas permitidas foi atingido
            if (totalLinhasPermitidas == linhaArquivo.Count)
            {
                // A full page returns -1 instead of throwing, so callers must check the result
                // before using it as an index.
                return -1;
            }

            LinhaArquivo lin = new LinhaArquivo();
            lin.ValorLidoArquivo = valorLinha;
            linhaArquivo.Add(lin);

            //retorna a posição em que foi adicionado
            return linhaArquivo.Count - 1;
        }

        /// <summary>
        /// Realiza a ordenação pelos primeiros 16 digitos da linha
        /// </summary>
        public void OrdenacaoCracha()
        {
            // Every line needs at least 16 leading digits. Otherwise Int64.Parse or Substring
            // fails inside Sort, which rethrows it as InvalidOperationException.
            linhaArquivo.Sort(LinhaArquivo.LinhaComparison);
        }

        /// <summary>
        /// Realiza a ordenação por ordenação pelo pis(17;29)
        /// </summary>
        public void OrdenacaoPIS()
        {
            // Characters 17 to 28 are compared, so lines need at least 29 characters. Character 16
            // belongs to neither key.
            linhaArquivo.Sort(LinhaArquivo.LinhaComparisonPIS);
        }

        /// <summary>
        /// Retorna a quantidade de linhas dentro de uma página da memória de trabalho.
        /// </summary>
        public int Count()
        {
            return linhaArquivo.Count;
        }
    }

    class LinhaArquivo: IComparable<LinhaArquivo>
    {

        private string valorLidoArquivo;

        public string ValorLidoArquivo
        {
          get { return valorLidoArquivo; }
          set { valorLidoArquivo = value; }
        }

        public int CompareTo(LinhaArquivo other)
        {
            // The whole line is compared as text, not numerically as in the two comparisons below.
            // A null ValorLidoArquivo on this side throws.
            return this.ValorLidoArquivo.CompareTo(other.ValorLidoArquivo);
        }

        /// <summary>
        /// Método de comparação do Delegate.
        /// </summary>
        public static Comparison<LinhaArquivo> LinhaComparison = new Comparison<LinhaArquivo>((plinha1,plinha2)=>{
            
            Int64 x, y;
            // The values are compared as numbers, so "0000000000000042" and "000000000000042 " are
            // equal. Int64.Parse accepts surrounding whitespace and a sign.
            x = Int64.Parse(plinha1.valorLidoArquivo.Substring(0, 16));
            y = Int64.Parse(plinha2.valorLidoArquivo.Substring(0, 16));

            // This gives the same 0 that x.CompareTo(y) would return for equal values.
            if (Object.Equals(x, y))
            {
                return 0;
            }

            return x.CompareTo(y);
    
        });

        public static Comparison<LinhaArquivo> LinhaComparisonPIS = new Comparison<LinhaArquivo>((plinha1, plinha2) =>
        {
            //ordenacao por pis
            Int64 x, y;
            x = Int64.Parse(plinha1.valorLidoArquivo.Substring(17, 12));
            y = Int64.Parse(plinha2.valorLidoArquivo.Substring(17, 12));

            if (Object.Equals(x, y))
            {
                return 0;
            }

            return x.CompareTo(y);
    
        });
    }

}
