// Stand-in for the SEFAZ web services (not the real servers): starts SefazServer on 127.0.0.1.
using System;

namespace SefazStub
{
    class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            using (SefazServer server = new SefazServer(port))
            {
                server.Start();
                Console.WriteLine("SEFAZ stand-in listening on " + server.Url + " (Enter stops it)");
                if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
