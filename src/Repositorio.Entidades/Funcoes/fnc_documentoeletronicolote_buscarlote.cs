namespace Repositorio.Entidades.Funcoes
{
    /// <summary>Lote gerado por fnc_documentoeletronicolote_buscarlote (ou o erro que impediu a geração).</summary>
    public class fnc_documentoeletronicolote_buscarlote
    {
        public bool erro { get; set; }
        public string mensagem { get; set; }
        public int? grupo { get; set; }
        public int? empresa { get; set; }
        public string uf { get; set; }
        public int? tipodocumento { get; set; }
        public long? numerolote { get; set; }
    }
}
