/*
 * Maps public.tipoveiculo_centrocusto, the cost center for a tipoveiculo at an empresalocado,
 * filiallocado and unidadelocado. Those four columns form the key, and centrocusto may be null.
 * The same names appear as columns of veiculo.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("tipoveiculo_centrocusto", Schema = "public")]
    public class tipoveiculo_centrocusto
    {
        [Key, Column(Order = 0)]
        public int tipoveiculo { get; set; }
        [Key, Column(Order = 1)]
        public int empresalocado { get; set; }
        [Key, Column(Order = 2)]
        public int filiallocado { get; set; }
        [Key, Column(Order = 3)]
        public int unidadelocado { get; set; }
        public int? centrocusto { get; set; }
    }
}
