/*
 * Maps public.embarque_tabela, with one row per table name holding an active flag, a run order and
 * the last audit sequence handled.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("embarque_tabela", Schema = "public")]
    public class embarque_tabela
    {
        [Key, Column(Order = 0)]
        public string tabela { get; set; }
        public bool ativo { get; set; }
        public int ordemexecucao { get; set; }
        public long ultimasequenciaauditoria { get; set; }
    }
}
