#pragma warning disable 1591

namespace PrinoRa
{
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("WebServiceConsuming", "1.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "NfeStatusServicoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico")]
    internal class NfeStatusServico : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public NfeStatusServico(string EndPoint)
        {
            this.Url = EndPoint;
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico/nfeStatusServicoNF", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeStatusServico", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string nfeStatusServicoNF(string nfeCabecMsg, string nfeDadosMsg)
        {
            object[] results = this.Invoke("nfeStatusServicoNF", new object[] {
                    nfeCabecMsg,
                    nfeDadosMsg});
            return ((string)(results[0]));
        }
    }
}
#pragma warning restore 1591
