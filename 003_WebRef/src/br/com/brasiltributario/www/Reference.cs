namespace WebRef.br.com.brasiltributario.www {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="wsProdutosSoap", Namespace="http://tempuri.org/")]
    public class wsProdutos : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback retornarInformacoesProdutoV2OperationCompleted;
        
        private System.Threading.SendOrPostCallback retornarInformacoesProdutoV3OperationCompleted;
        
        private bool useDefaultCredentialsSetExplicitly;

        /// <remarks/>
        public wsProdutos() {
            this.Url = global::WebRef.Properties.Settings.Default.WebRef_br_com_brasiltributario_www_wsProdutos;
            if ((this.IsLocalFileSystemWebService(this.Url) == true)) {
                this.UseDefaultCredentials = true;
                this.useDefaultCredentialsSetExplicitly = false;
            }
            else {
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        public new string Url {
            get {
                return base.Url;
            }
            set {
                if ((((this.IsLocalFileSystemWebService(base.Url) == true) 
                            && (this.useDefaultCredentialsSetExplicitly == false)) 
                            && (this.IsLocalFileSystemWebService(value) == false))) {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        public new bool UseDefaultCredentials {
            get {
                return base.UseDefaultCredentials;
            }
            set {
                base.UseDefaultCredentials = value;
                this.useDefaultCredentialsSetExplicitly = true;
            }
        }

        /// <remarks/>
        public event retornarInformacoesProdutoV2CompletedEventHandler retornarInformacoesProdutoV2Completed;
        
        /// <remarks/>
        public event retornarInformacoesProdutoV3CompletedEventHandler retornarInformacoesProdutoV3Completed;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/retornarInformacoesProdutoV2", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Produto retornarInformacoesProdutoV2(string idSegmento, string usuario, string senha, string ean, string ncm, string nome, string uf) {
            object[] results = this.Invoke("retornarInformacoesProdutoV2", new object[] {
                        idSegmento,
                        usuario,
                        senha,
                        ean,
                        ncm,
                        nome,
                        uf});
            return ((Produto)(results[0]));
        }
        
        /// <remarks/>
        public void retornarInformacoesProdutoV2Async(string idSegmento, string usuario, string senha, string ean, string ncm, string nome, string uf) {
            this.retornarInformacoesProdutoV2Async(idSegmento, usuario, senha, ean, ncm, nome, uf, null);
        }
        
        /// <remarks/>
        public void retornarInformacoesProdutoV2Async(string idSegmento, string usuario, string senha, string ean, string ncm, string nome, string uf, object userState) {
            if ((this.retornarInformacoesProdutoV2OperationCompleted == null)) {
                this.retornarInformacoesProdutoV2OperationCompleted = new System.Threading.SendOrPostCallback(this.OnretornarInformacoesProdutoV2OperationCompleted);
            }
            this.InvokeAsync("retornarInformacoesProdutoV2", new object[] {
                        idSegmento,
                        usuario,
                        senha,
                        ean,
                        ncm,
                        nome,
                        uf}, this.retornarInformacoesProdutoV2OperationCompleted, userState);
        }
        
        private void OnretornarInformacoesProdutoV2OperationCompleted(object arg) {
            if ((this.retornarInformacoesProdutoV2Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.retornarInformacoesProdutoV2Completed(this, new retornarInformacoesProdutoV2CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/retornarInformacoesProdutoV3", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Produto[] retornarInformacoesProdutoV3(string idSegmento, string usuario, string senha, string ean, string ncm, string nome, string uf, string limite) {
            object[] results = this.Invoke("retornarInformacoesProdutoV3", new object[] {
                        idSegmento,
                        usuario,
                        senha,
                        ean,
                        ncm,
                        nome,
                        uf,
                        limite});
            return ((Produto[])(results[0]));
        }
        
        /// <remarks/>
        public void retornarInformacoesProdutoV3Async(string idSegmento, string usuario, string senha, string ean, string ncm, string nome, string uf, string limite) {
            this.retornarInformacoesProdutoV3Async(idSegmento, usuario, senha, ean, ncm, nome, uf, limite, null);
        }
        
        /// <remarks/>
        public void retornarInformacoesProdutoV3Async(string idSegmento, string usuario, string senha, string ean, string ncm, string nome, string uf, string limite, object userState) {
            if ((this.retornarInformacoesProdutoV3OperationCompleted == null)) {
                this.retornarInformacoesProdutoV3OperationCompleted = new System.Threading.SendOrPostCallback(this.OnretornarInformacoesProdutoV3OperationCompleted);
            }
            this.InvokeAsync("retornarInformacoesProdutoV3", new object[] {
                        idSegmento,
                        usuario,
                        senha,
                        ean,
                        ncm,
                        nome,
                        uf,
                        limite}, this.retornarInformacoesProdutoV3OperationCompleted, userState);
        }
        
        private void OnretornarInformacoesProdutoV3OperationCompleted(object arg) {
            if ((this.retornarInformacoesProdutoV3Completed != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.retornarInformacoesProdutoV3Completed(this, new retornarInformacoesProdutoV3CompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
        
        /// <remarks/>
        public new void CancelAsync(object userState) {
            base.CancelAsync(userState);
        }
        
        private bool IsLocalFileSystemWebService(string url) {
            if (((url == null) 
                        || (url == string.Empty))) {
                return false;
            }
            System.Uri wsUri = new System.Uri(url);
            if (((wsUri.Port >= 1024) 
                        && (string.Compare(wsUri.Host, "localHost", System.StringComparison.OrdinalIgnoreCase) == 0))) {
                return true;
            }
            return false;
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.7.3056.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class Produto {

        private int idSegmentoField;
        
        private string ufField;
        
        private string nomeField;
        
        private string nome_tipiField;
        
        private string eanField;
        
        private string unidadeField;
        
        private string ncmField;
        
        private string exField;
        
        private string cestField;
        
        private string cst_icmsField;
        
        private string cst_icms_descrField;
        
        private string csosn_icmsField;
        
        private string csosn_icms_descrField;
        
        private decimal base_icms_varejoField;
        
        private decimal aliquota_icms_varejoField;
        
        private decimal perc_mva_rsField;
        
        private decimal perc_mva_4Field;
        
        private decimal perc_mva_7Field;
        
        private decimal perc_mva_outrosField;
        
        private decimal base_icmsField;
        
        private decimal aliquota_icmsField;
        
        private string base_legal_icmsField;
        
        private string cst_pisField;
        
        private string cst_pis_descrField;
        
        private string tipo_creditoField;
        
        private string cst_cofinsField;
        
        private string cst_cofins_descrField;
        
        private decimal base_pis_cofinsField;
        
        private decimal aliquota_pis_realField;
        
        private decimal aliquota_pis_presumidoField;
        
        private decimal aliquota_cofins_realField;
        
        private decimal aliquota_cofins_presumidoField;
        
        private decimal aliquota_icms_ecfField;
        
        private string base_legal_pis_cofinsField;
        
        private string natureza_operacaoField;
        
        private string far_registroField;
        
        private string far_ggremField;
        
        private string far_fabricanteField;
        
        private string far_composicaoField;
        
        private string far_substanciaField;
        
        private string far_pmfField;
        
        private string far_pmf_icms0Field;
        
        private decimal far_pmcField;
        
        private string far_pmc_icms0Field;
        
        private string far_tipoField;
        
        private string far_listaField;

        /// <remarks/>
        public int idSegmento {
            get {
                return this.idSegmentoField;
            }
            set {
                this.idSegmentoField = value;
            }
        }

        /// <remarks/>
        public string uf {
            get {
                return this.ufField;
            }
            set {
                this.ufField = value;
            }
        }

        /// <remarks/>
        public string nome {
            get {
                return this.nomeField;
            }
            set {
                this.nomeField = value;
            }
        }

        /// <remarks/>
        public string nome_tipi {
            get {
                return this.nome_tipiField;
            }
            set {
                this.nome_tipiField = value;
            }
        }

        /// <remarks/>
        public string ean {
            get {
                return this.eanField;
            }
            set {
                this.eanField = value;
            }
        }

        /// <remarks/>
        public string unidade {
            get {
                return this.unidadeField;
            }
            set {
                this.unidadeField = value;
            }
        }

        /// <remarks/>
        public string ncm {
            get {
                return this.ncmField;
            }
            set {
                this.ncmField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ex")]
        public string TipiExceptionCode {
            get {
                return this.exField;
            }
            set {
                this.exField = value;
            }
        }

        /// <remarks/>
        public string cest {
            get {
                return this.cestField;
            }
            set {
                this.cestField = value;
            }
        }

        /// <remarks/>
        public string cst_icms {
            get {
                return this.cst_icmsField;
            }
            set {
                this.cst_icmsField = value;
            }
        }

        /// <remarks/>
        public string cst_icms_descr {
            get {
                return this.cst_icms_descrField;
            }
            set {
                this.cst_icms_descrField = value;
            }
        }

        /// <remarks/>
        public string csosn_icms {
            get {
                return this.csosn_icmsField;
            }
            set {
                this.csosn_icmsField = value;
            }
        }

        /// <remarks/>
        public string csosn_icms_descr {
            get {
                return this.csosn_icms_descrField;
            }
            set {
                this.csosn_icms_descrField = value;
            }
        }

        /// <remarks/>
        public decimal base_icms_varejo {
            get {
                return this.base_icms_varejoField;
            }
            set {
                this.base_icms_varejoField = value;
            }
        }

        /// <remarks/>
        public decimal aliquota_icms_varejo {
            get {
                return this.aliquota_icms_varejoField;
            }
            set {
                this.aliquota_icms_varejoField = value;
            }
        }

        /// <remarks/>
        public decimal perc_mva_rs {
            get {
                return this.perc_mva_rsField;
            }
            set {
                this.perc_mva_rsField = value;
            }
        }

        /// <remarks/>
        public decimal perc_mva_4 {
            get {
                return this.perc_mva_4Field;
            }
            set {
                this.perc_mva_4Field = value;
            }
        }

        /// <remarks/>
        public decimal perc_mva_7 {
            get {
                return this.perc_mva_7Field;
            }
            set {
                this.perc_mva_7Field = value;
            }
        }

        /// <remarks/>
        public decimal perc_mva_outros {
            get {
                return this.perc_mva_outrosField;
            }
            set {
                this.perc_mva_outrosField = value;
            }
        }

        /// <remarks/>
        public decimal base_icms {
            get {
                return this.base_icmsField;
            }
            set {
                this.base_icmsField = value;
            }
        }

        /// <remarks/>
        public decimal aliquota_icms {
            get {
                return this.aliquota_icmsField;
            }
            set {
                this.aliquota_icmsField = value;
            }
        }

        /// <remarks/>
        public string base_legal_icms {
            get {
                return this.base_legal_icmsField;
            }
            set {
                this.base_legal_icmsField = value;
            }
        }

        /// <remarks/>
        public string cst_pis {
            get {
                return this.cst_pisField;
            }
            set {
                this.cst_pisField = value;
            }
        }

        /// <remarks/>
        public string cst_pis_descr {
            get {
                return this.cst_pis_descrField;
            }
            set {
                this.cst_pis_descrField = value;
            }
        }

        /// <remarks/>
        public string tipo_credito {
            get {
                return this.tipo_creditoField;
            }
            set {
                this.tipo_creditoField = value;
            }
        }

        /// <remarks/>
        public string cst_cofins {
            get {
                return this.cst_cofinsField;
            }
            set {
                this.cst_cofinsField = value;
            }
        }

        /// <remarks/>
        public string cst_cofins_descr {
            get {
                return this.cst_cofins_descrField;
            }
            set {
                this.cst_cofins_descrField = value;
            }
        }

        /// <remarks/>
        public decimal base_pis_cofins {
            get {
                return this.base_pis_cofinsField;
            }
            set {
                this.base_pis_cofinsField = value;
            }
        }

        /// <remarks/>
        public decimal aliquota_pis_real {
            get {
                return this.aliquota_pis_realField;
            }
            set {
                this.aliquota_pis_realField = value;
            }
        }

        /// <remarks/>
        public decimal aliquota_pis_presumido {
            get {
                return this.aliquota_pis_presumidoField;
            }
            set {
                this.aliquota_pis_presumidoField = value;
            }
        }

        /// <remarks/>
        public decimal aliquota_cofins_real {
            get {
                return this.aliquota_cofins_realField;
            }
            set {
                this.aliquota_cofins_realField = value;
            }
        }

        /// <remarks/>
        public decimal aliquota_cofins_presumido {
            get {
                return this.aliquota_cofins_presumidoField;
            }
            set {
                this.aliquota_cofins_presumidoField = value;
            }
        }

        /// <remarks/>
        public decimal aliquota_icms_ecf {
            get {
                return this.aliquota_icms_ecfField;
            }
            set {
                this.aliquota_icms_ecfField = value;
            }
        }

        /// <remarks/>
        public string base_legal_pis_cofins {
            get {
                return this.base_legal_pis_cofinsField;
            }
            set {
                this.base_legal_pis_cofinsField = value;
            }
        }

        /// <remarks/>
        public string natureza_operacao {
            get {
                return this.natureza_operacaoField;
            }
            set {
                this.natureza_operacaoField = value;
            }
        }

        /// <remarks/>
        public string far_registro {
            get {
                return this.far_registroField;
            }
            set {
                this.far_registroField = value;
            }
        }

        /// <remarks/>
        public string far_ggrem {
            get {
                return this.far_ggremField;
            }
            set {
                this.far_ggremField = value;
            }
        }

        /// <remarks/>
        public string far_fabricante {
            get {
                return this.far_fabricanteField;
            }
            set {
                this.far_fabricanteField = value;
            }
        }

        /// <remarks/>
        public string far_composicao {
            get {
                return this.far_composicaoField;
            }
            set {
                this.far_composicaoField = value;
            }
        }

        /// <remarks/>
        public string far_substancia {
            get {
                return this.far_substanciaField;
            }
            set {
                this.far_substanciaField = value;
            }
        }

        /// <remarks/>
        public string far_pmf {
            get {
                return this.far_pmfField;
            }
            set {
                this.far_pmfField = value;
            }
        }

        /// <remarks/>
        public string far_pmf_icms0 {
            get {
                return this.far_pmf_icms0Field;
            }
            set {
                this.far_pmf_icms0Field = value;
            }
        }

        /// <remarks/>
        public decimal far_pmc {
            get {
                return this.far_pmcField;
            }
            set {
                this.far_pmcField = value;
            }
        }

        /// <remarks/>
        public string far_pmc_icms0 {
            get {
                return this.far_pmc_icms0Field;
            }
            set {
                this.far_pmc_icms0Field = value;
            }
        }

        /// <remarks/>
        public string far_tipo {
            get {
                return this.far_tipoField;
            }
            set {
                this.far_tipoField = value;
            }
        }

        /// <remarks/>
        public string far_lista {
            get {
                return this.far_listaField;
            }
            set {
                this.far_listaField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    public delegate void retornarInformacoesProdutoV2CompletedEventHandler(object sender, retornarInformacoesProdutoV2CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class retornarInformacoesProdutoV2CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal retornarInformacoesProdutoV2CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public Produto Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((Produto)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    public delegate void retornarInformacoesProdutoV3CompletedEventHandler(object sender, retornarInformacoesProdutoV3CompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.7.3056.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class retornarInformacoesProdutoV3CompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        
        private object[] results;
        
        internal retornarInformacoesProdutoV3CompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) : 
                base(exception, cancelled, userState) {
            this.results = results;
        }

        /// <remarks/>
        public Produto[] Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((Produto[])(this.results[0]));
            }
        }
    }
}
