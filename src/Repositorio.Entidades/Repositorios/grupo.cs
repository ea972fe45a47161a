/*
 * Maps a row of public.grupo, keyed by codigo alone, with an int ativoinativo flag.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("grupo", Schema = "public")]
    public class grupo
    {
        [Key, Column(Order = 0)]
        public int codigo { get; set; }
        public int ativoinativo { get; set; }
    }
}
