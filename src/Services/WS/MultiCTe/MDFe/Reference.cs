// Proxy do serviço MDFe (Versao1) da MultiCTe, no estilo do wsdl.exe: só os métodos e tipos que o código chama.
#pragma warning disable 1591

namespace Services.WS.MultiCTe.MDFe.Versao1 {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="BasicHttpBinding_IMDFe", Namespace="http://tempuri.org/")]
    public partial class MDFe : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public MDFe() {
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ObterProtocolos", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoOfArrayOfintuHEDJ7Dj ObterProtocolos(string cnpj, string senha, string dataInicial, string dataFinal, string chaveAcesso) {
            object[] results = this.Invoke("ObterProtocolos", new object[] {
                        cnpj,
                        senha,
                        dataInicial,
                        dataFinal,
                        chaveAcesso});
            return ((RetornoOfArrayOfintuHEDJ7Dj)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ObterXML", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public RetornoOfArrayOfRetornoConsultaXMLlQrtB7Zh ObterXML(string cnpj, string senha, int[] protocolos) {
            object[] results = this.Invoke("ObterXML", new object[] {
                        cnpj,
                        senha,
                        protocolos});
            return ((RetornoOfArrayOfRetornoConsultaXMLlQrtB7Zh)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class RetornoOfArrayOfintuHEDJ7Dj {
        
        public bool Status { get; set; }
        
        public string Mensagem { get; set; }
        
        public int[] Objeto { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class RetornoOfArrayOfRetornoConsultaXMLlQrtB7Zh {
        
        public bool Status { get; set; }
        
        public string Mensagem { get; set; }
        
        public RetornoConsultaXML[] Objeto { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public partial class RetornoConsultaXML {
        
        public TipoXML TipoXML { get; set; }
        
        public string XML { get; set; }
        
        public string Chave { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public enum TipoXML {
        
        Emissao,
        
        Cancelamento,
    }
}

#pragma warning restore 1591
