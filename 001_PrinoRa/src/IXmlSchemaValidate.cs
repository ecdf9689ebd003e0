/*
 * IDispatch-only COM contract for validating an XML file against an XSD schema and namespace.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinoRa
{
    /// <summary>
    /// COM clients bind to the interface identity this Guid fixes.
    /// </summary>
    [Guid("77301352-7FEC-4BE8-A9B9-FC1C89B29298")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IXmlSchemaValidate
    {
        [DispId(1)]
        String ValidateXml(String xmlFileName, String xsdFileName, String nameSpace, ref Int32 ReturnCode, ref String ReturnText);
    }
}
