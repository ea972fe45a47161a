// Proxy do serviço Gnre (lotes de GNRE) do EDIWS, no estilo do wsdl.exe: só os métodos e tipos que o código chama.
#pragma warning disable 1591

namespace Services.WS.GNRE {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="GnreSoap", Namespace="http://www.ediws.example/ediws")]
    public partial class Gnre : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public Gnre() {
            this.Url = "http://localhost/DrateVio/EDIWS/Gnre.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/ProcessarLoteGNRE", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoWSDrateVio ProcessarLoteGNRE(string pChaveAcesso, int pGrupo, int pEmpresa, string pUF, long pNumeroLote) {
            object[] results = this.Invoke("ProcessarLoteGNRE", new object[] {
                        pChaveAcesso,
                        pGrupo,
                        pEmpresa,
                        pUF,
                        pNumeroLote});
            return ((RetornoWSDrateVio)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class RetornoWSDrateVio {
        
        private bool sucessoField;
        
        private string idsessaoField;
        
        private string mensagemField;
        
        public bool sucesso {
            get {
                return this.sucessoField;
            }
            set {
                this.sucessoField = value;
            }
        }
        
        public string idsessao {
            get {
                return this.idsessaoField;
            }
            set {
                this.idsessaoField = value;
            }
        }
        
        public string mensagem {
            get {
                return this.mensagemField;
            }
            set {
                this.mensagemField = value;
            }
        }
    }
}

#pragma warning restore 1591
