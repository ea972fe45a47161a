using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("documentoeletronicoeventoregistrado", Schema = "public")]
    public class documentoeletronicoeventoregistrado
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public int situacaoenvioemail { get; set; }
        public int situacaoenvioemailpdf { get; set; }
        public int situacaoenviocopiaxml { get; set; }
        public int situacaoenviocopiapdf { get; set; }
    }
}
