/*
 * Maps public.cartacorrecao, keyed by six integer columns running from grupo to numero.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Carta de correção eletrônica (CC-e) de um CT-e ou NF-e.</summary>
    [Table("cartacorrecao", Schema = "public")]
    public class cartacorrecao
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
        public int diferenciadornumero { get; set; }
        [Key, Column(Order = 5)]
        public int numero { get; set; }
        /// <summary>
        /// Text identifier of the correction event.
        /// </summary>
        public string ideventocce { get; set; }
        /// <summary>
        /// Nullable references to the source document's type and sequence, so a row can exist
        /// without them.
        /// </summary>
        public int? tipodocumentoorigem { get; set; }
        public int? numerosequenciadocumentoorigem { get; set; }
    }
}
