/*
 * Maps a product's grouping and accounting classification per grupo and empresa. Its nullable
 * fields share names with the classification fields of notafiscalsimples_item.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("produto_agrupamento", Schema = "public")]
    public class produto_agrupamento
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public string produto { get; set; }
        public int? grupoproduto { get; set; }
        public int? subgrupoproduto { get; set; }
        public int? reduzido { get; set; }
        public int? centrocusto { get; set; }
        public int? basepara { get; set; }
    }
}
