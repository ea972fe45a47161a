namespace Repositorio.Services.WS.PelvivioWebRPT {
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "4.8.3752.0")]
    public delegate void GerarPDFCompletedEventHandler(object sender, GerarPDFCompletedEventArgs e);
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.8.3752.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.ediws.example/ediws")]
    public enum Situacaoprocessamento {
        
        /// <remarks/>
        Sucesso,
        
        /// <remarks/>
        Erro,
    }
}
