// Proxy do serviço de resultados de exames (Medicina e Segurança) do Senior G5, no estilo do wsdl.exe: só o método e os tipos que o código chama.
#pragma warning disable 1591

namespace Repositorio.Services.WS.SistemaMedSegSenior.ResultadoExame {
    using System;
    using System.Web.Services;
    using System.Diagnostics;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    using System.ComponentModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="sm_Synccom_senior_g5_rh_sm_ResultadosExamesPortBinding", Namespace="http://services.senior.com.br")]
    public partial class g5seniorservices : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        public g5seniorservices() {
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://services.senior.com.br/Resultados_3", RequestNamespace="http://services.senior.com.br", ResponseNamespace="http://services.senior.com.br", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute("result")]
        public resultadosExamesResultados3Out Resultados_3(string user, string password, int encryption, resultadosExamesResultados3In parameters) {
            object[] results = this.Invoke("Resultados_3", new object[] {
                        user,
                        password,
                        encryption,
                        parameters});
            return ((resultadosExamesResultados3Out)(results[0]));
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.senior.com.br")]
    public partial class resultadosExamesResultados3In {
        
        public int numEmp { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool numEmpSpecified { get; set; }
        
        public string datRes { get; set; }
        
        public int codFic { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool codFicSpecified { get; set; }
        
        public int oriExa { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool oriExaSpecified { get; set; }
        
        public int codExa { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool codExaSpecified { get; set; }
        
        public int codAte { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool codAteSpecified { get; set; }
        
        public string datSol { get; set; }
        
        public int codOem { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool codOemSpecified { get; set; }
        
        public string tipOpe { get; set; }
        
        public string sitExa { get; set; }
        
        public string tipExa { get; set; }
        
        public int codPar { get; set; }
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool codParSpecified { get; set; }
        
        public string norAlt { get; set; }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://services.senior.com.br")]
    public partial class resultadosExamesResultados3Out {
        
        public string erroExecucao { get; set; }
    }
}

#pragma warning restore 1591
