// STAND-IN: a time clock (REP) for this library's jobs; see Relogio.cs.
// Usage: RelogioREP.exe [state file] [port]; it listens on every local address (default port
// 5151) and answers the search by serial on UDP port 32767.
using System;

namespace RelogioREP
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string arquivo = args.Length > 0 ? args[0] : "relogio.txt";
            int porta = args.Length > 1 ? int.Parse(args[1]) : 5151;
            Relogio relogio = new Relogio(Estado.Carregar(arquivo), porta);
            relogio.Iniciar();
            Console.WriteLine("Relógio (stand-in) nº {0} na porta {1}. Enter encerra.", relogio.Estado.NumeroSerie, relogio.Porta);
            Console.ReadLine();
            relogio.Parar();
        }
    }
}
