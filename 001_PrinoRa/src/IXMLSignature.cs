/*
 * IDispatch-only COM contract that adds an XML signature to a source file using a certificate.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinoRa
{
    [Guid("21775C09-AA08-4EC1-90A1-1A7C251F4EFE")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IXMLSignature
    {
        /// <summary>
        /// Every option, including the certificate password, is passed as a string.
        /// </summary>
        [DispId(1)]
        String AddXMLSignature(String XMLSourceFile, String CertLocation, String XMLElemName, String CertOrigin, String X509DataFmt, String CertLocationPwd, String PreserveWhiteSpaces, ref Int32 ReturnCode, ref String ReturnText);
    }
}
