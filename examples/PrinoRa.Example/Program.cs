/*
 * Picks one PrinoRa class by the first command-line word, casts it to its dispatch interface and
 * passes the remaining words as positional string arguments. Results come back through the return
 * value and the ref ReturnCode and ReturnText, and the job's ReturnCode becomes the process exit
 * code. A missing or unknown job prints usage or an error and exits with 1.
 */
using System;
using PrinoRa;

namespace PrinoRa.Example
{
    /// <summary>
    /// Runs one PrinoRa job the way a COM caller does: through the dispatch interface, with the
    /// method's own arguments, then prints the return value, ReturnCode and ReturnText.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: PrinoRa.Example.exe JOB ARGS...");
                Console.WriteLine("  ws XMLSourceFile XMLHeaderFile CertLocation CertOrigin CertLocationPwd ProxyServer ProxyUser ProxyPwd ServiceName ServiceEndPoint PreserveWhiteSpaces");
                Console.WriteLine("  sign XMLSourceFile CertLocation XMLElemName CertOrigin X509DataFmt CertLocationPwd PreserveWhiteSpaces");
                Console.WriteLine("  check XMLSourceFile PreserveWhiteSpaces");
                Console.WriteLine("  cleanup XMLSourceFile NSPrefixList PreserveWhiteSpaces RemoveDSigNS");
                Console.WriteLine("  validate xmlFileName xsdFileName nameSpace");
                Console.WriteLine("  listcerts ListMode IncludeDisallowedCerts");
                Console.WriteLine("  extract XMLSourceFile PreserveWhiteSpaces");
                Console.WriteLine("  barcode NFeID imgFileName");
                Console.WriteLine("  version");
                return 1;
            }
            // Copies args[1] to args[12] into a[0] to a[11] and drops any later words. For
            // example, "check f.xml" gives a[0] = "f.xml" and leaves a[1] null until the next
            // loop.
            string[] a = new string[12];
            for (int i = 1; i < args.Length && i <= a.Length; i++) a[i - 1] = args[i];
            // An omitted argument reaches the job as an empty string, never as null, so short
            // command lines still call the method with every parameter filled.
            for (int i = 0; i < a.Length; i++) if (a[i] == null) a[i] = string.Empty;

            // The jobs write returnCode and returnText by ref. They start at 0 and empty, so a job
            // that leaves them untouched still reports success.
            int returnCode = 0;
            string returnText = string.Empty;
            object result;
            // The job name is matched case-insensitively, so "Sign" and "SIGN" both select the
            // sign job.
            switch (args[0].ToLower())
            {
                case "ws":
                    // The ws job takes the most arguments, eleven, a[0] to a[10].
                    result = ((IWSSefaz)new WSSefaz()).WSInvocation(a[0], a[1], a[2], a[3], a[4], a[5], a[6], a[7], a[8], a[9], a[10], ref returnCode, ref returnText);
                    break;
                case "sign":
                    result = ((IXMLSignature)new XMLSignature()).AddXMLSignature(a[0], a[1], a[2], a[3], a[4], a[5], a[6], ref returnCode, ref returnText);
                    break;
                case "check":
                    // The method fills found by ref with the number of signatures it saw. It is
                    // printed apart from Result because the check job alone has this extra output.
                    int found = 0;
                    result = ((IXMLSignatureCheck)new XMLSignatureCheck()).CheckXMLSignature(a[0], a[1], ref found, ref returnCode, ref returnText);
                    Console.WriteLine("SignaturesFound: " + found);
                    break;
                case "cleanup":
                    result = ((IXMLCleanUp)new XMLCleanUp()).CleanUpXML(a[0], a[1], a[2], a[3], ref returnCode, ref returnText);
                    break;
                case "validate":
                    result = ((IXmlSchemaValidate)new XmlSchemaValidate()).ValidateXml(a[0], a[1], a[2], ref returnCode, ref returnText);
                    break;
                case "listcerts":
                    result = ((IWinCertificates)new WinCertificates()).ListWinCertificates(a[0], a[1], ref returnCode, ref returnText);
                    break;
                case "extract":
                    result = ((IWinCertificates)new WinCertificates()).ExtractWinCertificate(a[0], a[1], ref returnCode, ref returnText);
                    break;
                case "barcode":
                    result = ((IDANFEBarCode)new DANFEBarCode()).GenerateBarCode(a[0], a[1], ref returnCode, ref returnText);
                    break;
                case "version":
                    // Version takes no arguments and never touches returnCode, so this job always
                    // exits with 0.
                    result = ((IModuleVersion)new ModuleVersion()).Version();
                    break;
                default:
                    Console.WriteLine("unknown job: " + args[0]);
                    return 1;
            }
            Console.WriteLine("Result: " + result);
            Console.WriteLine("ReturnCode: " + returnCode);
            Console.WriteLine("ReturnText: " + returnText);
            // The exit code is whatever the job put in returnCode, so a script can test the job's
            // outcome directly.
            return returnCode;
        }
    }
}
