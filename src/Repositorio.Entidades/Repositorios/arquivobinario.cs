/*
 * Maps the public.arquivobinario table to an Entity Framework entity that holds a stored file's
 * bytes together with optional identifiers of the document the file belongs to.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Arquivo armazenado no banco.</summary>
    [Table("arquivobinario", Schema = "public")]
    public class arquivobinario
    {
        /// <summary>
        /// Sole key column of the table.
        /// </summary>
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public string nomearquivo { get; set; }
        public string extensao { get; set; }
        public int? tamanho { get; set; }
        /// <summary>
        /// Raw file bytes; tamanho is a separate nullable column, so nothing here ties it to the
        /// array length.
        /// </summary>
        public byte[] conteudoarquivo { get; set; }
        public DateTime dtinc { get; set; }
        /// <summary>
        /// Every field from here down to tipoarquivo is nullable, so a file can be stored without
        /// being linked to any document.
        /// </summary>
        public int? tipodocumento { get; set; }
        public int? grupo { get; set; }
        public int? empresa { get; set; }
        public int? filial { get; set; }
        public int? unidade { get; set; }
        public int? diferenciadornumero { get; set; }
        public int? serie { get; set; }
        public long? numerosequencia { get; set; }
        public string cnpjcpfcodigoemissor { get; set; }
        public DateTime? dtemissao { get; set; }
        public int? tipoarquivo { get; set; }
    }
}
