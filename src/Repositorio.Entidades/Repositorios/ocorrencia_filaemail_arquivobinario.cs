/*
 * Link row pairing an e-mail queue occurrence with a stored binary file. The two ids together form
 * the key, so the same pair cannot repeat.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Comprovante anexado ao e-mail de uma ocorrência.</summary>
    [Table("ocorrencia_filaemail_arquivobinario", Schema = "public")]
    public class ocorrencia_filaemail_arquivobinario
    {
        [Key, Column(Order = 0)]
        public long idocorrencia_filaemail { get; set; }
        [Key, Column(Order = 1)]
        public long idarquivobinario { get; set; }
    }
}
