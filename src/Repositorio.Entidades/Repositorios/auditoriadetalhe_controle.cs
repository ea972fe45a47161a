/*
 * Maps autoria.auditoriadetalhe_controle, which keeps one row per table name with active and
 * modified flags and the last sequence recorded for that table.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("auditoriadetalhe_controle", Schema = "autoria")]
    public class auditoriadetalhe_controle
    {
        [Key, Column(Order = 0)]
        public string tabela { get; set; }
        public string schematabela { get; set; }
        public bool ativo { get; set; }
        public bool modificado { get; set; }
        /// <summary>
        /// Last sequence reached for this table, held as a 64-bit counter.
        /// </summary>
        public long ultimasequencia { get; set; }
    }
}
