/*
 * Shared test data and helpers: paths of certificate files under the test output's data folder, a
 * small NFe document, a writer that puts each file in its own temporary folder, and an import of
 * certificates into Mono's store with certmgr. Tests that sign or check through the store call
 * PutCertificateInStore first. A lock and a flag make that import run once per process even when
 * tests run in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PrinoRa.Tests
{
    /// <summary>Test data: the .pfx files and an elliptic-curve .cer in data/, a scratch folder, and test.pfx's and the .cer's
    /// certificates put into Mono's store once, test.pfx's as a trusted root too.</summary>
    static class TestFiles
    {
        public const string PfxPassword = "test123";
        public const string CertName = "PRINORA TESTE";
        public static readonly string Pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "test.pfx");
        /// <summary>Self-signed, same password, and trusted nowhere.</summary>
        public static readonly string UntrustedPfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "untrusted.pfx");
        public static readonly string EcCer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "ec.cer");

        /// <summary>
        /// Its infNFe Id is "NFe" followed by the same 44 digits the barcode and SEFAZ tests use as
        /// Key, so the key is read back by dropping the first three characters.
        /// </summary>
        public const string NFe =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<NFe xmlns=\"http://www.portalfiscal.inf.br/nfe\"><infNFe Id=\"NFe29181012345678000195550010000000011000000010\" versao=\"4.00\"><ide><cUF>29</cUF></ide></infNFe></NFe>";

        public static string Write(string name, string content)
        {
            // A fresh GUID folder per call lets tests reuse names such as nfe.xml without
            // overwriting each other's files, and keeps a request's companion files beside it.
            string dir = Path.Combine(Path.GetTempPath(), "prinora-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, content);
            return path;
        }

        private static bool stored;
        private static readonly object storeLock = new object();

        public static void PutCertificateInStore()
        {
            lock (storeLock)
            {
                // The flag is read and set inside the lock, so a second caller waits for the first
                // import to finish instead of seeing it half done.
                if (stored) return;
                // Adds the certificate to My and then imports the pfx's private key, so signing by
                // store name can find a key; the Trust entry makes it a root for signature checks.
                Run("-add -c -p " + PfxPassword + " My " + Pfx);
                Run("-importKey -c -p " + PfxPassword + " My " + Pfx);
                Run("-add -c -p " + PfxPassword + " Trust " + Pfx);
                Run("-add -c My " + EcCer);
                stored = true;
            }
        }

        private static void Run(string args)
        {
            ProcessStartInfo psi = new ProcessStartInfo("certmgr", args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process p = Process.Start(psi))
            {
                // Output is drained before waiting so certmgr never blocks on a full pipe; its
                // exit code is not checked.
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
        }
    }
}
