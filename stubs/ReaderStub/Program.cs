// Stand-in for the RFID reader device (not a real reader): serves ReaderEmulator on a pseudo-terminal.
using System;

namespace ReaderStub
{
    class Program
    {
        static void Main(string[] args)
        {
            string port = args.Length > 0 ? args[0] : "/tmp/rfid-reader";
            using (ReaderEmulator emulator = new ReaderEmulator(port))
            {
                Console.WriteLine("RFID reader stand-in on " + port + " (Enter stops it)");
                if (Console.ReadLine() == null) System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            }
        }
    }
}
