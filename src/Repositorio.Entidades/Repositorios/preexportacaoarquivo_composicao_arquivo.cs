/*
 * Maps one generated file of a pre-export document. id is an Identity column, so the database
 * assigns it on insert and Entity Framework reads it back after saving.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Arquivo gerado de um documento da pré-exportação (armazenamento fora de arquivobinario).</summary>
    [Table("preexportacaoarquivo_composicao_arquivo", Schema = "public")]
    public class preexportacaoarquivo_composicao_arquivo
    {
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        public long idpreexportacaoarquivocomp { get; set; }
        public string nomearquivo { get; set; }
        public string extensao { get; set; }
        /// <summary>
        /// A nullable int stored separately, not derived from the length of conteudoarquivo.
        /// </summary>
        public int? tamanho { get; set; }
        public byte[] conteudoarquivo { get; set; }
    }
}
