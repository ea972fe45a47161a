/*
 * Maps one configuration row for each grupo and empresa pair, holding a single text access key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("dratevioi_empresa_configuracao", Schema = "public")]
    public class dratevioi_empresa_configuracao
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        public string chaveacessosim { get; set; }
    }
}
