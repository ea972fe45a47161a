/*
 * Maps a PEF generation queue row keyed by a long sequence; it references the PEF by grupo,
 * empresa and sequenciapef and keeps an attempt counter.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("gerardocumentoautomatico_pef", Schema = "public")]
    public class gerardocumentoautomatico_pef
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public long sequenciapef { get; set; }
        public int tentativatransmitir { get; set; }
    }
}
