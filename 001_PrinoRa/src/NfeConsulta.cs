#pragma warning disable 1591

namespace PrinoRa
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("WebServiceConsuming", "1.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "NfeConsultaSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeConsulta")]
    internal class NfeConsulta : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public NfeConsulta(string EndPoint)
        {
            this.Url = EndPoint;
        }
    }
}
#pragma warning restore 1591
