/*
 * Maps public.relatorio, a report name under an id; relatorio_upload rows point here through
 * idrelatorio.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Relatório (RPT).</summary>
    [Table("relatorio", Schema = "public")]
    public class relatorio
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public string nomerelatorio { get; set; }
    }
}
