/*
 * Maps a risk-management request row of public.gerenciamentorisco, identified by sequencia alone.
 * grupo and empresa are plain columns here, not part of the key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Solicitação de gerenciamento de risco (situacao 1 pendente, 2 enviada, 3 aprovada).</summary>
    [Table("gerenciamentorisco", Schema = "public")]
    public class gerenciamentorisco
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        /// <summary>
        /// Nullable, so a row may carry no situacao at all besides the listed values.
        /// </summary>
        public int? situacao { get; set; }
        public int? tipoinclusao { get; set; }
        public DateTime? dtcancelamento { get; set; }
        /// <summary>
        /// The four documentoorigem columns are each nullable, and nothing in the class requires
        /// them to be set together.
        /// </summary>
        public int? grupodocumentoorigem { get; set; }
        public int? empresadocumentoorigem { get; set; }
        public int? filialdocumentoorigem { get; set; }
        public int? unidadedocumentoorigem { get; set; }
        /// <summary>
        /// Non-nullable count, so a new instance reads 0 until it is set.
        /// </summary>
        public int qtdtentativatransmissao { get; set; }
        public DateTime? dtinc { get; set; }
    }
}
