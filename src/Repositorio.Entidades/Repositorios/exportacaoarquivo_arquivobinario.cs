/*
 * Maps arquivo.exportacaoarquivo_arquivobinario, a file attached to an export queue entry.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Arquivo de um registro da fila: no próprio registro (tipoarmazenamento 2) ou em arquivobinario (1).</summary>
    [Table("exportacaoarquivo_arquivobinario", Schema = "arquivo")]
    public class exportacaoarquivo_arquivobinario
    {
        /// <summary>
        /// Identity column: the database assigns id on insert and Entity Framework reads it back,
        /// so new rows leave it at 0.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        /// <summary>
        /// Links the file to its queue entry.
        /// </summary>
        public long idexportacaoarquivo { get; set; }
        public int tipoarquivo { get; set; }
        public int situacao { get; set; }
        public int tipoarmazenamento { get; set; }
        /// <summary>
        /// Points to the arquivobinario row when the file is stored there.
        /// </summary>
        public long? idarquivobinario { get; set; }
        public string nomearquivo { get; set; }
        public string extensao { get; set; }
        public int? tamanho { get; set; }
        public byte[] conteudoarquivo { get; set; }
        public DateTime dtinc { get; set; }
    }
}
