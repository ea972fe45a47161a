using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Arquivo armazenado no banco.</summary>
    [Table("arquivobinario", Schema = "public")]
    public class arquivobinario
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public string nomearquivo { get; set; }
        public string extensao { get; set; }
        public int? tamanho { get; set; }
        public byte[] conteudoarquivo { get; set; }
        public DateTime dtinc { get; set; }
    }
}
