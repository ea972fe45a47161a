// Proxy do serviço PEF (pagamento eletrônico de frete) do EDIWS, no estilo do wsdl.exe: só os métodos e tipos que o código chama.
#pragma warning disable 1591

namespace Repositorio.Services.WS.PEF {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="PEFSoap", Namespace="http://www.ediws.example/ediws")]
    public partial class PEF : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public PEF() {
            this.Url = "http://localhost/DrateVio/EDIWS/PEF.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/EnviarContratoFrete", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoWSDrateVio EnviarContratoFrete(int pGrupo, int pEmpresa, long pSequencia) {
            object[] results = this.Invoke("EnviarContratoFrete", new object[] {
                        pGrupo,
                        pEmpresa,
                        pSequencia});
            return ((RetornoWSDrateVio)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/CancelarContratoFrete", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoWSDrateVio CancelarContratoFrete(int pGrupo, int pEmpresa, long pSequencia, string pJustificativa) {
            object[] results = this.Invoke("CancelarContratoFrete", new object[] {
                        pGrupo,
                        pEmpresa,
                        pSequencia,
                        pJustificativa});
            return ((RetornoWSDrateVio)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/EncerrarContratoFrete", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoWSDrateVio EncerrarContratoFrete(int pGrupo, int pEmpresa, long pSequencia) {
            object[] results = this.Invoke("EncerrarContratoFrete", new object[] {
                        pGrupo,
                        pEmpresa,
                        pSequencia});
            return ((RetornoWSDrateVio)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/BuscarValorValePedagio", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoWSRoterizacao BuscarValorValePedagio(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pCategoriaVeiculo, int pTrajeto, int pTipoTransacao, string pTipoConsulta, int pCodigoAdministradora) {
            object[] results = this.Invoke("BuscarValorValePedagio", new object[] {
                        pGrupo,
                        pEmpresa,
                        pFilial,
                        pUnidade,
                        pCategoriaVeiculo,
                        pTrajeto,
                        pTipoTransacao,
                        pTipoConsulta,
                        pCodigoAdministradora});
            return ((RetornoWSRoterizacao)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class RetornoWSRoterizacao {
        
        private string codigoMensagemAdministradoraField;
        
        private string pedagioValorField;
        
        private string mensagemCompletaField;
        
        public string CodigoMensagemAdministradora {
            get {
                return this.codigoMensagemAdministradoraField;
            }
            set {
                this.codigoMensagemAdministradoraField = value;
            }
        }
        
        public string PedagioValor {
            get {
                return this.pedagioValorField;
            }
            set {
                this.pedagioValorField = value;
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
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class RetornoWSDrateVio {
        
        private SituacaoEnvio situacaoEnvioField;
        
        private int codigoMensagemAdministradoraField;
        
        private string mensagemCompletaField;
        
        public SituacaoEnvio SituacaoEnvio {
            get {
                return this.situacaoEnvioField;
            }
            set {
                this.situacaoEnvioField = value;
            }
        }
        
        public int CodigoMensagemAdministradora {
            get {
                return this.codigoMensagemAdministradoraField;
            }
            set {
                this.codigoMensagemAdministradoraField = value;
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
