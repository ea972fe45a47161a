/*
 * Client proxy for the national NF-e distribution-of-interest SOAP service. The caller sets Url
 * (and any client certificate) on an instance, then passes the request message as an XmlNode to
 * nfeDistDFeInteresse, which returns the reply element.
 */
#pragma warning disable 1591

// Proxy do serviço de distribuição de DF-e de interesse da NF-e (ambiente nacional da sefaz, SOAP 1.2), no estilo do wsdl.exe,
// só com o método que o serviço chama.
namespace Repositorio.Services.WS.Sefaz.NFeDistribuicaoDFe {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="NFeDistribuicaoDFeSoap12", Namespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeDistribuicaoDFe")]
    public class NFeDistribuicaoDFe : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public NFeDistribuicaoDFe() {
            // The binding is SOAP 1.2, but SoapHttpClientProtocol defaults to 1.1, so without this
            // switch the envelope and content type would not match.
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/nfe/wsdl/NFeDistribuicaoDFe/nfeDistDFeInteresse", RequestNamespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeDistribuicaoDFe", ResponseNamespace="http://www.portalfiscal.inf.br/nfe/wsdl/NFeDistribuicaoDFe", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode nfeDistDFeInteresse(System.Xml.XmlNode nfeDadosMsg) {
            // Invoke wraps the node in the nfeDistDFeInteresse element and blocks until the reply
            // comes back. A SOAP fault arrives as an exception.
            object[] results = this.Invoke("nfeDistDFeInteresse", new object[] {
                        nfeDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
