// Proxy do serviço WsAutenticacao da Unidocs (HBSIS), no estilo do wsdl.exe: só os métodos e tipos que o código chama.
#pragma warning disable 1591

namespace Repositorio.Services.WS.Unidocs.Autenticacao {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="WsAutenticacaoPortBinding", Namespace="http://ws.unidocs.com.br/")]
    public partial class WsAutenticacao : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public WsAutenticacao() {
            this.Url = "http://unidocs.com.br:8088/ws/WsAutenticacao";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://ws.unidocs.com.br/autenticar", RequestNamespace="http://ws.unidocs.com.br/", ResponseNamespace="http://ws.unidocs.com.br/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("return")]
        public respostaAutenticacao autenticar(string cnpj, string senha) {
            object[] results = this.Invoke("autenticar", new object[] {
                        cnpj,
                        senha});
            return ((respostaAutenticacao)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://ws.unidocs.com.br/")]
    public partial class respostaAutenticacao {
        
        public int codigo { get; set; }
        
        public string mensagem { get; set; }
        
        public string idSessao { get; set; }
    }
}

#pragma warning restore 1591
