// Proxy do serviço WsConsultaDownloadCTe da Unidocs (HBSIS), no estilo do wsdl.exe: só os métodos e tipos que o código chama.
#pragma warning disable 1591

namespace Repositorio.Services.WS.Unidocs.ConsultaDownloadCTe {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WsConsultaDownloadCTePortBinding", Namespace="http://ws.unidocs.com.br/")]
    public partial class WsConsultaDownloadCTe : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public WsConsultaDownloadCTe() {
            this.Url = "http://unidocs.com.br:8088/ws/WsConsultaDownloadCTe";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.unidocs.com.br/consultaDocumento", RequestNamespace="http://ws.unidocs.com.br/", ResponseNamespace="http://ws.unidocs.com.br/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public respostaConsultaDocumento consultaDocumento(string idSessao, string cnpjEmbarcador, string dataConsulta, bool somenteNaoConsultados, bool anexarNfe, [System.Xml.Serialization.XmlIgnoreAttribute()] bool anexarNfeSpecified) {
            object[] results = this.Invoke("consultaDocumento", new object[] {
                        idSessao,
                        cnpjEmbarcador,
                        dataConsulta,
                        somenteNaoConsultados,
                        anexarNfe,
                        anexarNfeSpecified});
            return ((respostaConsultaDocumento)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.unidocs.com.br/obterResultadoConsulta", RequestNamespace="http://ws.unidocs.com.br/", ResponseNamespace="http://ws.unidocs.com.br/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public respostaResultadoConsulta obterResultadoConsulta(string idSessao, long codigoRequisicaoConsulta) {
            object[] results = this.Invoke("obterResultadoConsulta", new object[] {
                        idSessao,
                        codigoRequisicaoConsulta});
            return ((respostaResultadoConsulta)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.unidocs.com.br/realizarDownloadArquivos", RequestNamespace="http://ws.unidocs.com.br/", ResponseNamespace="http://ws.unidocs.com.br/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public respostaDownload realizarDownloadArquivos(string idSessao, int codigoArquivoCompactado) {
            object[] results = this.Invoke("realizarDownloadArquivos", new object[] {
                        idSessao,
                        codigoArquivoCompactado});
            return ((respostaDownload)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.unidocs.com.br/")]
    public partial class respostaConsultaDocumento {
        
        public int codigo { get; set; }
        
        public string mensagem { get; set; }
        
        public long codigoRequisicaoConsulta { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.unidocs.com.br/")]
    public partial class respostaResultadoConsulta {
        
        public int codigo { get; set; }
        
        public string mensagem { get; set; }
        
        public int statusRequisicaoConsulta { get; set; }
        
        [System.Xml.Serialization.XmlElementAttribute("codigoArquivos")]
        public long[] codigoArquivos { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.unidocs.com.br/")]
    public partial class respostaDownload {
        
        public int codigo { get; set; }
        
        public string mensagem { get; set; }
        
        public int statusArquivoCompactado { get; set; }
        
        public string conteudoArquivo { get; set; }
    }
}

#pragma warning restore 1591
