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
    [System.Web.Services.WebServiceBindingAttribute(Name = "NfeRetRecepcaoSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao")]
    internal class NfeRetRecepcao : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public NfeRetRecepcao(string EndPoint)
        {
            this.Url = EndPoint;
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao/nfeRetRecepcao", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NfeRetRecepcao", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string nfeRetRecepcao(string nfeCabecMsg, string nfeDadosMsg)
        {
            object[] results = this.Invoke("nfeRetRecepcao", new object[] {
                    nfeCabecMsg,
                    nfeDadosMsg});
            return ((string)(results[0]));
        }
    }
}
#pragma warning restore 1591
