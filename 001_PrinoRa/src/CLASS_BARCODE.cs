/*
 * Declares two COM interfaces reachable only through IDispatch, so late-bound callers invoke
 * members by DispId; each interface exposes one member at DispId 1.
 */
using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace PrinoRa
{
    [Guid("B0DD6906-6E7E-4302-8947-A25299E65586")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDANFEBarCode
    {
        /// <summary>
        /// Callers get a status code and text back through the ref parameters, besides the returned
        /// string.
        /// </summary>
        [DispId(1)]
        String GenerateBarCode(String NFeID, String imgFileName, ref Int32 ReturnCode, ref String ReturnText);
    }

    [Guid("48E677FD-3439-495D-9CF8-D4FA3D833972")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IModuleVersion
    {
        [DispId(1)]
        String Version();
    }
}
