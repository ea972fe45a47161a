using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Item do armazenamento a sincronizar pelo servidor de impressão (DratevioIWS).</summary>
    [Table("armazenamentosincronizacao", Schema = "public")]
    public class armazenamentosincronizacao
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public int situacao { get; set; }
    }
}
