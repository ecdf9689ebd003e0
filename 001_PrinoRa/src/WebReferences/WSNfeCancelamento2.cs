#pragma warning disable 1591

namespace PrinoRa.WSNfeCancelamento2
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("WebServiceConsuming", "1.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "NfeCancelamento2Soap12", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento2")]
    public class NfeCancelamento2 : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
    }
}
#pragma warning restore 1591
