/*
 * Maps public.despesaoperacional, an operational expense row identified by a long id and located
 * by grupo, empresa and the document's branch and unit.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("despesaoperacional", Schema = "public")]
    public class despesaoperacional
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filialdocumento { get; set; }
        public int unidadedocumento { get; set; }
    }
}
