/*
 * Records which centrocusto values are enabled for a reduzido within a grupo and empresa. All four
 * columns form the key, so each row is one enabled pairing.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("planoconta_habilitado_centrocusto", Schema = "public")]
    public class planoconta_habilitado_centrocusto
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public int reduzido { get; set; }
        [Key, Column(Order = 3)]
        public int centrocusto { get; set; }
    }
}
