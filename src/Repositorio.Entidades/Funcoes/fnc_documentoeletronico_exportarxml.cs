namespace Repositorio.Entidades.Funcoes
{
    /// <summary>XML de um documento eletrônico (ou do seu evento).</summary>
    public class fnc_documentoeletronico_exportarxml
    {
        public string chaveacesso { get; set; }
        public string conteudoxml { get; set; }
    }
}
