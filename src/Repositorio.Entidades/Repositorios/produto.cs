/*
 * Maps a product row keyed by grupo, empresa and the string codigo, with a description and a
 * non-nullable tipocombustivel.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("produto", Schema = "public")]
    public class produto
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public string codigo { get; set; }
        public string descricao { get; set; }
        public int tipocombustivel { get; set; }
    }
}
