// A stand-in for the company's server: start it before the app. Arguments: the address to listen
// on (else http://127.0.0.1:8090/) and the data file (else dados.xml beside it).
using System;
using System.IO;
using System.Threading;

namespace Coruja.Servico
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string endereco = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            string arquivo = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "dados.xml");

            Servidor servidor = new Servidor(endereco, arquivo);
            servidor.Iniciar();
            Console.WriteLine("Servidor em " + endereco + ", dados de " + arquivo + ". Ctrl+C encerra.");

            ManualResetEvent fim = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                fim.Set();
            };
            fim.WaitOne();
            servidor.Parar();
        }
    }
}
