/*
 * Declares an IDispatch-only COM interface with one web service call that takes every setting as a
 * string: source and header files, certificate, proxy, service name and endpoint.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PrinoRa
{
    [Guid("E18C3088-ABDE-4CA0-BB0A-053FF98505B4")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IWSSefaz
    {
        /// <summary>
        /// Even the PreserveWhiteSpaces option arrives as a string; status comes back through
        /// ReturnCode and ReturnText by reference.
        /// </summary>
        [DispId(1)]
        String WSInvocation(String XMLSourceFile, String XMLHeaderFile, String CertLocation, String CertOrigin, String CertLocationPwd, String ProxyServer, String ProxyUser, String ProxyPwd, String ServiceName, String ServiceEndPoint, String PreserveWhiteSpaces, ref Int32 ReturnCode, ref String ReturnText);
    }
}
