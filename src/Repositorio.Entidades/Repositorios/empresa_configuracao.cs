using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("empresa_configuracao", Schema = "public")]
    public class empresa_configuracao
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        public int checarduplicidadenotafiscalentrada { get; set; }
        public string emailretornodocumentoeletronico { get; set; }
    }
}
