#pragma warning disable 1591

namespace PrinoRa
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("WebServiceConsuming", "1.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "NfeRecepcaoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRecepcao")]
    internal class NfeRecepcao : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public NfeRecepcao(string EndPoint)
        {
            this.Url = EndPoint;
        }
    }
}
#pragma warning restore 1591
