using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("filial_configuracao", Schema = "public")]
    public class filial_configuracao
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public int filial { get; set; }
        /// <summary>Último NSU de NF-e recebido da distribuição DF-e.</summary>
        public string ultimonsu { get; set; }
        /// <summary>Último NSU de CT-e recebido da distribuição DF-e.</summary>
        public string ultimonsucte { get; set; }
    }
}
