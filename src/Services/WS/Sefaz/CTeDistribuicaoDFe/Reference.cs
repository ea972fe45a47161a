/*
 * SOAP 1.2 client for the CT-e DF-e distribution service. Its single operation wraps the given XML
 * node in the request element of the service namespace, sends it through
 * SoapHttpClientProtocol.Invoke, and returns the XML node of the response.
 */
#pragma warning disable 1591

// Proxy do serviço de distribuição de DF-e de interesse do CT-e (ambiente nacional da sefaz, SOAP 1.2), no estilo do wsdl.exe,
// só com o método que o serviço chama.
namespace Repositorio.Services.WS.Sefaz.CTeDistribuicaoDFe {
    using System.Web.Services;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="CTeDistribuicaoDFeSoap12", Namespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeDistribuicaoDFe")]
    public class CTeDistribuicaoDFe : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// The binding is SOAP 1.2, so the version is set here, overriding the protocol's default
        /// of SOAP 1.1.
        /// </summary>
        public CTeDistribuicaoDFe() {
            this.SoapVersion = System.Web.Services.Protocols.SoapProtocolVersion.Soap12;
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.portalfiscal.inf.br/cte/wsdl/CTeDistribuicaoDFe/cteDistDFeInteresse", RequestNamespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeDistribuicaoDFe", ResponseNamespace="http://www.portalfiscal.inf.br/cte/wsdl/CTeDistribuicaoDFe", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public System.Xml.XmlNode cteDistDFeInteresse(System.Xml.XmlNode cteDadosMsg) {
            // Invoke uses the attributes on this method for the SOAP action, the namespaces and
            // the wrapped literal style. The first result is the content of the reply.
            object[] results = this.Invoke("cteDistDFeInteresse", new object[] {
                        cteDadosMsg});
            return ((System.Xml.XmlNode)(results[0]));
        }
    }
}
