// Proxy do serviço Averbacao (averbação de seguro de carga) do EDIWS, no estilo do wsdl.exe: só os métodos e tipos que o código chama.
#pragma warning disable 1591

namespace Services.WS.AverbacaoWS {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="AverbacaoSoap", Namespace="http://www.ediws.example/ediws")]
    public partial class Averbacao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public Averbacao() {
            this.Url = "http://localhost/DrateVio/EDIWS/Averbacao.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/AverbarDocumento", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoWSDrateVio AverbarDocumento(string pChaveAcesso, int pGrupo, int pEmpresa, long pSequencia) {
            object[] results = this.Invoke("AverbarDocumento", new object[] {
                        pChaveAcesso,
                        pGrupo,
                        pEmpresa,
                        pSequencia});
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
        
        private string mensagemField;
        
        public bool sucesso {
            get {
                return this.sucessoField;
            }
            set {
                this.sucessoField = value;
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
