#pragma warning disable 1591

namespace PrinoRa.Web_References.CTeDistribuicaoDFe
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("WebServiceConsuming", "1.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "CTeDistribuicaoDFeSoap12", Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CTeDistribuicaoDFe")]
    public class CTeDistribuicaoDFe : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/cte/wsdl/CTeDistribuicaoDFe/cteDistDFeInteresse", RequestNamespace = "http://www.portalfiscal.inf.br/cte/wsdl/CTeDistribuicaoDFe", ResponseNamespace = "http://www.portalfiscal.inf.br/cte/wsdl/CTeDistribuicaoDFe", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("cteDistDFeInteresseResult")]
        public System.Xml.XmlNode cteDistDFeInteresse(System.Xml.XmlNode cteDadosMsg)
        {
            object[] results = this.Invoke("cteDistDFeInteresse", new object[] {
                    cteDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
#pragma warning restore 1591
