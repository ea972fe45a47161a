namespace Repositorio.Services.WS.AvaWebRPT {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WebRPTSoap", Namespace="http://www.ediws.example/ediws")]
    public partial class WebRPT : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        private System.Threading.SendOrPostCallback GerarPDFOperationCompleted;
        
        /// <remarks/>
        public WebRPT() {
            this.Url = "http://localhost/dratevio/ediws/WebRPT.asmx";
        }
        
        /// <remarks/>
        public event GerarPDFCompletedEventHandler GerarPDFCompleted;
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/GerarPDF", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetSolicImp GerarPDF(SolicImp solicImp) {
            object[] results = this.Invoke("GerarPDF", new object[] {
                        solicImp});
            return ((RetSolicImp)(results[0]));
        }
        
        /// <remarks/>
        public void GerarPDFAsync(SolicImp solicImp) {
            this.GerarPDFAsync(solicImp, null);
        }
        
        /// <remarks/>
        public void GerarPDFAsync(SolicImp solicImp, object userState) {
            if ((this.GerarPDFOperationCompleted == null)) {
                this.GerarPDFOperationCompleted = new System.Threading.SendOrPostCallback(this.OnGerarPDFOperationCompleted);
            }
            this.InvokeAsync("GerarPDF", new object[] {
                        solicImp}, this.GerarPDFOperationCompleted, userState);
        }
        
        private void OnGerarPDFOperationCompleted(object arg) {
            if ((this.GerarPDFCompleted != null)) {
                System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
                this.GerarPDFCompleted(this, new GerarPDFCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GerarPDFCompletedEventHandler(object sender, GerarPDFCompletedEventArgs e);
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public partial class GerarPDFCompletedEventArgs : System.ComponentModel.AsyncCompletedEventArgs {
        private object[] results;

        internal GerarPDFCompletedEventArgs(object[] results, System.Exception exception, bool cancelled, object userState) :
                base(exception, cancelled, userState) {
            this.results = results;
        }

        public RetSolicImp Result {
            get {
                this.RaiseExceptionIfNecessary();
                return ((RetSolicImp)(this.results[0]));
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public enum Situacaoprocessamento {
        
        /// <remarks/>
        Sucesso,
        
        /// <remarks/>
        Erro,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class SolicImp {
        private string versaoField;

        private Rpt[] rPTField;

        public string versao {
            get {
                return this.versaoField;
            }
            set {
                this.versaoField = value;
            }
        }

        public Rpt[] RPT {
            get {
                return this.rPTField;
            }
            set {
                this.rPTField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class Rpt {
        private string nomeField;

        private byte[] arquivoRPTField;

        private string caminhoRPTField;

        private ConexaoBD conexaoBDField;

        private ImpItem[] impListField;

        public string nome {
            get {
                return this.nomeField;
            }
            set {
                this.nomeField = value;
            }
        }

        public byte[] arquivoRPT {
            get {
                return this.arquivoRPTField;
            }
            set {
                this.arquivoRPTField = value;
            }
        }

        public string caminhoRPT {
            get {
                return this.caminhoRPTField;
            }
            set {
                this.caminhoRPTField = value;
            }
        }

        public ConexaoBD conexaoBD {
            get {
                return this.conexaoBDField;
            }
            set {
                this.conexaoBDField = value;
            }
        }

        public ImpItem[] impList {
            get {
                return this.impListField;
            }
            set {
                this.impListField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class ConexaoBD {
        private string servidorField;

        private string portaField;

        private string bancoField;

        private string usuarioField;

        private string senhaField;

        public string servidor {
            get {
                return this.servidorField;
            }
            set {
                this.servidorField = value;
            }
        }

        public string porta {
            get {
                return this.portaField;
            }
            set {
                this.portaField = value;
            }
        }

        public string banco {
            get {
                return this.bancoField;
            }
            set {
                this.bancoField = value;
            }
        }

        public string usuario {
            get {
                return this.usuarioField;
            }
            set {
                this.usuarioField = value;
            }
        }

        public string senha {
            get {
                return this.senhaField;
            }
            set {
                this.senhaField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class ImpItem {
        private string nomePDFField;

        private Param[] paramListField;

        public string nomePDF {
            get {
                return this.nomePDFField;
            }
            set {
                this.nomePDFField = value;
            }
        }

        public Param[] paramList {
            get {
                return this.paramListField;
            }
            set {
                this.paramListField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class Param {
        private string nomeField;

        private string valueField;

        public string nome {
            get {
                return this.nomeField;
            }
            set {
                this.nomeField = value;
            }
        }

        public string value {
            get {
                return this.valueField;
            }
            set {
                this.valueField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class RetSolicImp {
        private Situacaoprocessamento situacaoProcessamentoField;

        private string mensagemRespotaField;

        private RetImpItem[] retImpListField;

        public Situacaoprocessamento situacaoProcessamento {
            get {
                return this.situacaoProcessamentoField;
            }
            set {
                this.situacaoProcessamentoField = value;
            }
        }

        public string mensagemRespota {
            get {
                return this.mensagemRespotaField;
            }
            set {
                this.mensagemRespotaField = value;
            }
        }

        public RetImpItem[] retImpList {
            get {
                return this.retImpListField;
            }
            set {
                this.retImpListField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class RetImpItem {
        private byte[] arquivoGeradoField;

        private int quantidadeRegistroField;

        public byte[] arquivoGerado {
            get {
                return this.arquivoGeradoField;
            }
            set {
                this.arquivoGeradoField = value;
            }
        }

        public int quantidadeRegistro {
            get {
                return this.quantidadeRegistroField;
            }
            set {
                this.quantidadeRegistroField = value;
            }
        }
    }
}
