/*
 * Pending-check result: erro and mensagem, then the queue id, the grupo, empresa, filial and
 * unidade owner, and the access key of the XML awaiting automatic import.
 */
namespace Repositorio.Entidades.Funcoes
{
    public class fnc_xmlimportacaoautomaticawms_verificapendencia
    {
        public bool erro { get; set; }
        public string mensagem { get; set; }
        public long id { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        public string chaveacesso { get; set; }
    }
}
