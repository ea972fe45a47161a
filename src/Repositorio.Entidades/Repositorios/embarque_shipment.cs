/*
 * Maps public.embarque_shipment, which tracks the XML status of each shipment by its long
 * sequence.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("embarque_shipment", Schema = "public")]
    public class embarque_shipment
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public int situacaoxml { get; set; }
    }
}
