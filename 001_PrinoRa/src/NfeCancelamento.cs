#pragma warning disable 1591

namespace PrinoRa
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("WebServiceConsuming", "1.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "NfeCancelamentoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeCancelamento")]
    internal class NfeCancelamento : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public NfeCancelamento(string EndPoint)
        {
            this.Url = EndPoint;
        }
    }
}
#pragma warning restore 1591
