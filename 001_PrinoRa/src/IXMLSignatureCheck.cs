/*
 * IDispatch-only COM contract for checking the signatures in an XML file.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinoRa
{
    [Guid("1648CCCA-1DCE-4FB9-B46F-23A085B227B2")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IXMLSignatureCheck
    {
        /// <summary>
        /// SignaturesFound comes back by reference alongside the Int32 result.
        /// </summary>
        [DispId(1)]
        Int32 CheckXMLSignature(String XMLSourceFile, String PreserveWhiteSpaces, ref Int32 SignaturesFound, ref Int32 ReturnCode, ref String ReturnText);
    }
}
