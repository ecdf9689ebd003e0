#pragma warning disable 1591

namespace PrinoRa
{
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.312")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name = "CadConsultaCadastroSoap", Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro")]
    internal class CadConsultaCadastro : System.Web.Services.Protocols.SoapHttpClientProtocol
    {
        public CadConsultaCadastro(string EndPoint)
        {
            this.Url = EndPoint;
        }

        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro/consultaCadastro", RequestNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro", ResponseNamespace = "http://www.portalfiscal.inf.br/nfe/wsdl/CadConsultaCadastro", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string consultaCadastro(string nfeCabecMsg, string nfeDadosMsg)
        {
            object[] results = this.Invoke("consultaCadastro", new object[] {
                    nfeCabecMsg,
                    nfeDadosMsg});
            return ((string)(results[0]));
        }
    }
}
#pragma warning restore 1591
