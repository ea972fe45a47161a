// Proxy do serviço IntegracaoValePedagio (extrato de vale-pedágio) do EDIWS, no estilo do wsdl.exe: só os métodos e tipos que o código chama.
#pragma warning disable 1591

namespace Services.WS.IntegracaoValePedagio {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="IntegracaoValePedagioSoap", Namespace="http://www.ediws.example/ediws")]
    public partial class ValePedagio : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public ValePedagio() {
            this.Url = "http://localhost/DrateVio/EDIWS/IntegracaoValePedagio.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/ImportarExtrato", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoWSDrateVio ImportarExtrato(int pGrupo, int pEmpresa) {
            object[] results = this.Invoke("ImportarExtrato", new object[] {
                        pGrupo,
                        pEmpresa});
            return ((RetornoWSDrateVio)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class RetornoWSDrateVio {
        
        private SituacaoEnvio situacaoEnvioField;
        
        private string mensagemCompletaField;
        
        public SituacaoEnvio SituacaoEnvio {
            get {
                return this.situacaoEnvioField;
            }
            set {
                this.situacaoEnvioField = value;
            }
        }
        
        public string MensagemCompleta {
            get {
                return this.mensagemCompletaField;
            }
            set {
                this.mensagemCompletaField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public enum SituacaoEnvio {
        
        [System.Xml.Serialization.XmlEnumAttribute("0")]
        Item0,
        
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
        
        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,
    }
}

#pragma warning restore 1591
