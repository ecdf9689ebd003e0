/*
 * Late-bound COM contract for listing Windows certificates and for extracting a certificate from
 * an XML file.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinoRa
{
    [Guid("79F1BB62-2248-4A5C-812F-49BBF101A2C1")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWinCertificates
    {
        /// <summary>
        /// Options arrive as strings, and the outcome comes back through ReturnCode and ReturnText.
        /// </summary>
        [DispId(1)]
        String ListWinCertificates(String ListMode, String IncludeDisallowedCerts, ref Int32 ReturnCode, ref String ReturnText);

        [DispId(2)]
        String ExtractWinCertificate(String XMLSourceFile, String PreserveWhiteSpaces, ref Int32 ReturnCode, ref String ReturnText);
    }
}
