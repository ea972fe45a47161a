/*
 * Maps public.empresa, keyed by grupo and codigo, so a company code is unique only within its
 * group; the active flag is an int.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("empresa", Schema = "public")]
    public class empresa
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int codigo { get; set; }
        public int ativoinativo { get; set; }
    }
}
