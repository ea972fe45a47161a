// Proxy do serviço EFDReinf (fechamento da EFD-REINF) do EDIWS, no estilo do wsdl.exe: só os métodos e tipos que o código chama.
#pragma warning disable 1591

namespace Services.WS.REINF {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="EFDReinfSoap", Namespace="http://www.ediws.example/ediws")]
    public partial class EFDReinf : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public EFDReinf() {
            this.Url = "http://localhost/DrateVio/EDIWS/EFDReinf.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/ConsultaRetornoFechamento", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoWSDrateVio ConsultaRetornoFechamento(string pChaveAcesso, int pGrupo, int pEmpresa, long pIdDeclaracao, long pIdUsuario) {
            object[] results = this.Invoke("ConsultaRetornoFechamento", new object[] {
                        pChaveAcesso,
                        pGrupo,
                        pEmpresa,
                        pIdDeclaracao,
                        pIdUsuario});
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
