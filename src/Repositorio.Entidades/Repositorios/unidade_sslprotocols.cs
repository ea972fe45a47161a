/*
 * Maps public.unidade_sslprotocols, one row per protocol enabled for a unidade. All five columns
 * form the key, so each unit lists a given idsslprotocols value at most once. Several rows
 * together give the unit's full set.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Protocolos SSL (valores de SslProtocols) habilitados para o SMTP da unidade.</summary>
    [Table("unidade_sslprotocols", Schema = "public")]
    public class unidade_sslprotocols
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public int filial { get; set; }
        [Key, Column(Order = 3)]
        public int unidade { get; set; }
        [Key, Column(Order = 4)]
        public int idsslprotocols { get; set; }
    }
}
