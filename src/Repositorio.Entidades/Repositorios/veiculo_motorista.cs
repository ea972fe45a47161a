/*
 * Maps public.veiculo_motorista, the motorista recorded for a veiculo within a grupo and empresa.
 * The three-column key allows one driver per vehicle per company.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("veiculo_motorista", Schema = "public")]
    public class veiculo_motorista
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public string veiculo { get; set; }
        public string motorista { get; set; }
    }
}
