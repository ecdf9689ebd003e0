#pragma warning disable 1591

namespace PrinoRa.WSDPecRecepcao
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("WebServiceConsuming", "1.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "SCERecepcaoRFBSoap12", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/SCERecepcaoRFB")]
    public class SCERecepcaoRFB : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public sceCabecMsg sceCabecMsgValue;

        [System.Web.Services.Protocols.SoapHeaderAttribute("sceCabecMsgValue", Direction = System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/nfe/wsdl/SCERecepcaoRFB/sceRecepcaoDPEC", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("sceRecepcaoDPECResult", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/SCERecepcaoRFB")]
        public System.Xml.XmlNode sceRecepcaoDPEC([System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/SCERecepcaoRFB")] System.Xml.XmlNode sceDadosMsg)
        {
            object[] results = this.Invoke("sceRecepcaoDPEC", new object[] {
                    sceDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/SCERecepcaoRFB")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/SCERecepcaoRFB", IsNullable = false)]
    public class sceCabecMsg : System.Web.Services.Protocols.SoapHeader
    {
        public string versaoDados;
    }
}
#pragma warning restore 1591
