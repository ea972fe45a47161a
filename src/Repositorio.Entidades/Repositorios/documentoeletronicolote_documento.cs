using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("documentoeletronicolote_documento", Schema = "public")]
    public class documentoeletronicolote_documento
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public string uf { get; set; }
        [Key, Column(Order = 3)]
        public int tipodocumento { get; set; }
        [Key, Column(Order = 4)]
        public long numerolote { get; set; }
        [Key, Column(Order = 5)]
        public int sequencia { get; set; }
        public int situacaoenvioemail { get; set; }
        public int situacaoenvioemailpdf { get; set; }
        public int situacaoenviocopiaxml { get; set; }
        public int situacaoenviocopiapdf { get; set; }
        public int situacaocopiapdf { get; set; }
    }
}
