// Proxy do serviço NFSe (NFS-e) do EDIWS, no estilo do wsdl.exe: só os métodos e tipos que o código chama.
#pragma warning disable 1591

namespace Repositorio.Services.WS.NFSe {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="NFSeSoap", Namespace="http://www.ediws.example/ediws")]
    public partial class NFSe : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public NFSe() {
            this.Url = "http://localhost/DrateVio/EDIWS/NFSe.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/Enviar", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoNFSe Enviar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero) {
            object[] results = this.Invoke("Enviar", new object[] {
                        pGrupo,
                        pEmpresa,
                        pFilial,
                        pUnidade,
                        pDiferenciadorNumero,
                        pSerie,
                        pNumero});
            return ((RetornoNFSe)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/ProcessarRetornoNFSe", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoNFSe ProcessarRetornoNFSe(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero) {
            object[] results = this.Invoke("ProcessarRetornoNFSe", new object[] {
                        pGrupo,
                        pEmpresa,
                        pFilial,
                        pUnidade,
                        pDiferenciadorNumero,
                        pSerie,
                        pNumero});
            return ((RetornoNFSe)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/Cancelar", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoNFSe Cancelar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero, string pJustificativa, int pCodigoUsuario) {
            object[] results = this.Invoke("Cancelar", new object[] {
                        pGrupo,
                        pEmpresa,
                        pFilial,
                        pUnidade,
                        pDiferenciadorNumero,
                        pSerie,
                        pNumero,
                        pJustificativa,
                        pCodigoUsuario});
            return ((RetornoNFSe)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/GerarDANFSe", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] GerarDANFSe(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, long pNumero) {
            object[] results = this.Invoke("GerarDANFSe", new object[] {
                        pGrupo,
                        pEmpresa,
                        pFilial,
                        pUnidade,
                        pDiferenciadorNumero,
                        pSerie,
                        pNumero});
            return ((byte[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.ediws.example/ediws/PegarXmlEnvioPrefeitura", RequestNamespace="http://www.ediws.example/ediws", ResponseNamespace="http://www.ediws.example/ediws", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string PegarXmlEnvioPrefeitura(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero) {
            object[] results = this.Invoke("PegarXmlEnvioPrefeitura", new object[] {
                        pGrupo,
                        pEmpresa,
                        pFilial,
                        pUnidade,
                        pDiferenciadorNumero,
                        pSerie,
                        pNumero});
            return ((string)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public partial class RetornoNFSe {
        
        private SituacaoProcessamento situacaoProcessamentoField;
        
        private SituacaoArquivo situacaoNFSeField;
        
        private string mensagemField;
        
        public SituacaoProcessamento SituacaoProcessamento {
            get {
                return this.situacaoProcessamentoField;
            }
            set {
                this.situacaoProcessamentoField = value;
            }
        }
        
        public SituacaoArquivo SituacaoNFSe {
            get {
                return this.situacaoNFSeField;
            }
            set {
                this.situacaoNFSeField = value;
            }
        }
        
        public string Mensagem {
            get {
                return this.mensagemField;
            }
            set {
                this.mensagemField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public enum SituacaoProcessamento {
        
        [System.Xml.Serialization.XmlEnumAttribute("0")]
        Item0,
        
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
        
        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public enum SituacaoArquivo {
        
        [System.Xml.Serialization.XmlEnumAttribute("0")]
        Item0,
        
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
        
        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,
    }
}

#pragma warning restore 1591
