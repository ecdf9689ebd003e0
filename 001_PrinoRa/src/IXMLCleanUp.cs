/*
 * IDispatch-only COM contract for cleaning an XML file, with every option passed as a string.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinoRa
{
    [Guid("C88A7AF3-ADCC-412F-905E-E6CE3A53A5B6")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IXMLCleanUp
    {
        /// <summary>
        /// Late-bound callers depend on this DispId, so it must not change.
        /// </summary>
        [DispId(1)]
        String CleanUpXML(String XMLSourceFile, String NSPrefixList, String PreserveWhiteSpaces, String RemoveDSigNS, ref Int32 ReturnCode, ref String ReturnText);
    }
}
