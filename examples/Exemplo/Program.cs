/*
 * Console program that builds ComunicadorParams from the application settings with ModoOculto on
 * and initializes the Comunicador singleton. It then calls ObterDataHoraREP and Coletar in turn,
 * printing each code, and finishes with Finalizar.
 */
using System;
using System.Configuration;
using NORDARIX;

namespace Exemplo
{
    /// <summary>
    /// Reads the clock's date and time and collects its records into an AFD file, hidden.
    /// </summary>
    public static class Program
    {
        public static int Main()
        {
            ComunicadorParams parametros = new ComunicadorParams
            {
                EnderecoIP = ConfigurationManager.AppSettings["EnderecoIP"],
                PortaComunicacao = ConfigurationManager.AppSettings["Porta"],
                NumeroSerie = ConfigurationManager.AppSettings["NumeroSerie"],
                SenhaDados = ConfigurationManager.AppSettings["Senha"],
                CPF = ConfigurationManager.AppSettings["CPF"],
                CaminhoColeta = ConfigurationManager.AppSettings["CaminhoColeta"],
                ModoOculto = true,
            };

            Comunicador comunicador = Comunicador.Instance;
            int retorno = comunicador.Inicializar(parametros);
            Console.WriteLine("Inicializar: {0}", retorno);
            // A nonzero Inicializar code ends the program at once, before Finalizar is called.
            if (retorno != 0)
                return retorno;

            int dataHora = comunicador.ObterDataHoraREP();
            Console.WriteLine("ObterDataHoraREP: {0}", dataHora);
            int coleta = comunicador.Coletar();
            Console.WriteLine("Coletar: {0}", coleta);

            comunicador.Finalizar();
            // The date-and-time code wins when nonzero, and Coletar runs either way: codes 0 then
            // 5 return 5, and codes 3 then 0 return 3.
            return dataHora != 0 ? dataHora : coleta;
        }
    }
}
