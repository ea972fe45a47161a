/*
 * Maps an attachment row keyed by sequencia plus nomearquivo. One queued e-mail can therefore hold
 * several attachments, as long as their file names differ.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Anexo de um e-mail da fila (logemailenviado).</summary>
    [Table("logemailenviado_anexo", Schema = "public")]
    public class logemailenviado_anexo
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        [Key, Column(Order = 1)]
        public string nomearquivo { get; set; }
        public byte[] conteudoarquivo { get; set; }
    }
}
