#pragma warning disable 1591

namespace PrinoRa.WSDPecConsulta
{
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("WebServiceConsuming", "1.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "SCEConsultaRFBSoap12", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/SCEConsultaRFB")]
    public class SCEConsultaRFB : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public sceCabecMsg sceCabecMsgValue;

        [System.Web.Services.Protocols.SoapHeaderAttribute("sceCabecMsgValue", Direction = System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/nfe/wsdl/SCEConsultaRFB/sceConsultaDPEC", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Bare)]
        [return: System.Xml.Serialization.XmlElementAttribute("sceConsultaDPECResult", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/SCEConsultaRFB")]
        public System.Xml.XmlNode sceConsultaDPEC([System.Xml.Serialization.XmlElementAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/SCEConsultaRFB")] System.Xml.XmlNode sceDadosMsg)
        {
            object[] results = this.Invoke("sceConsultaDPEC", new object[] {
                    sceDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/SCEConsultaRFB")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/SCEConsultaRFB", IsNullable = false)]
    public class sceCabecMsg : System.Web.Services.Protocols.SoapHeader
    {
        public string versaoDados;
    }
}
#pragma warning restore 1591
