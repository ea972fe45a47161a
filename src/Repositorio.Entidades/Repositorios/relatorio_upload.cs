/*
 * Maps public.relatorio_upload, which keeps a report's file bytes in conteudoarquivo. idrelatorio
 * matches relatorio.id and may be null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Arquivo RPT de um relatório.</summary>
    [Table("relatorio_upload", Schema = "public")]
    public class relatorio_upload
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public long? idrelatorio { get; set; }
        public byte[] conteudoarquivo { get; set; }
    }
}
