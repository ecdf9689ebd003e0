// Stand-in for the product tax-data web service (not the real one): starts ProdutosServer on 127.0.0.1.
using System;

namespace ProdutosStub
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8091;
            using (ProdutosServer server = new ProdutosServer(port))
            {
                server.Start();
                Console.WriteLine("Product service stand-in listening on " + server.Url + " (Enter stops it)");
                if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
