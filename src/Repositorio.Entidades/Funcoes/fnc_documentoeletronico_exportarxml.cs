/*
 * Pairs an access key with the XML text exported for it.
 */
namespace Repositorio.Entidades.Funcoes
{
    public class fnc_documentoeletronico_exportarxml
    {
        public string chaveacesso { get; set; }
        public string conteudoxml { get; set; }
    }
}
