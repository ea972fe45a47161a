/*
 * Maps the toll voucher transmission queue, keyed by seven columns running from sequencia to
 * sequenciadocumento.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Fila de transmissão de vale-pedágio (situacao 1 pendente).</summary>
    [Table("gerardocumentoautomatico_valepedagio", Schema = "public")]
    public class gerardocumentoautomatico_valepedagio
    {
        /// <summary>
        /// The key starts with sequencia, so key lookups pass it first and the document location
        /// after it.
        /// </summary>
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        [Key, Column(Order = 1)]
        public int grupo { get; set; }
        [Key, Column(Order = 2)]
        public int empresa { get; set; }
        [Key, Column(Order = 3)]
        public int filial { get; set; }
        [Key, Column(Order = 4)]
        public int unidade { get; set; }
        [Key, Column(Order = 5)]
        public int diferenciadorsequencia { get; set; }
        [Key, Column(Order = 6)]
        public int sequenciadocumento { get; set; }
        public int situacao { get; set; }
        /// <summary>
        /// Attempt counter; it defaults to 0 on a new instance.
        /// </summary>
        public int tentativatransmitir { get; set; }
    }
}
