// Proxy do serviço SimConsulta (download de NF-e pelo SIM) do EDIWS, no estilo do wsdl.exe: só os métodos e tipos que o código chama.
#pragma warning disable 1591

namespace Services.WS.SimConsulta {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="SimConsultaSoap", Namespace="http://www.ediws.example/ediws")]
    public partial class SimConsulta : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public SimConsulta() {
            this.Url = "http://localhost/DrateVio/EDIWS/SimConsulta.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/ConsultaSimNFeCompleta", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoWSSimConsulta ConsultaSimNFeCompleta(int pGrupo, int pEmpresa, int pFilial, string pChaveAcesso, bool pSomenteConsultar) {
            object[] results = this.Invoke("ConsultaSimNFeCompleta", new object[] {
                        pGrupo,
                        pEmpresa,
                        pFilial,
                        pChaveAcesso,
                        pSomenteConsultar});
            return ((RetornoWSSimConsulta)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class RetornoWSSimConsulta {
        
        private bool erroField;
        
        private string mensagemField;
        
        public bool erro {
            get {
                return this.erroField;
            }
            set {
                this.erroField = value;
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
