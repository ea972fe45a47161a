/*
 * Maps one row of the public.gerenciadorarisco table, keyed by grupo, empresa and codigo together.
 * The Column Order values set the order in which Entity Framework expects those three key values.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Gerenciadora de risco com que a empresa trabalha.</summary>
    [Table("gerenciadorarisco", Schema = "public")]
    public class gerenciadorarisco
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public int codigo { get; set; }
        public int ativoinativo { get; set; }
    }
}
