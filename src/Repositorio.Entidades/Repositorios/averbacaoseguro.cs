/*
 * Maps public.averbacaoseguro, the cargo insurance endorsement record, keyed by grupo, empresa and
 * sequencia.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Averbação do seguro de carga de um documento (situacao 1 pendente, 2 averbado, 3 erro).</summary>
    [Table("averbacaoseguro", Schema = "public")]
    public class averbacaoseguro
    {
        /// <summary>
        /// Column Order fixes the position of each part of the three-column composite key, so
        /// lookups by key values must pass grupo, empresa and sequencia in that order.
        /// </summary>
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public long sequencia { get; set; }
        public int situacao { get; set; }
        public int evento { get; set; }
        public int? tipodocumento { get; set; }
        /// <summary>
        /// The endorsement's own branch and unit are required, while the document fields that
        /// follow are nullable.
        /// </summary>
        public int filialaverbacao { get; set; }
        public int unidadeaverbacao { get; set; }
        public int? filialdocumento { get; set; }
        public int? unidadedocumento { get; set; }
        public int? diferenciadornumerodocumento { get; set; }
        public int? seriedocumento { get; set; }
        public long? numerodocumento { get; set; }
        public string cnpjcpfcodigoemissordocumento { get; set; }
        public DateTime? dtemissaodocumento { get; set; }
        public int? usuarioemissor { get; set; }
        /// <summary>
        /// Response XML stored as text.
        /// </summary>
        public string xmlretorno { get; set; }
        /// <summary>
        /// Count of transmission attempts; it is non-nullable, so a new instance starts at 0.
        /// </summary>
        public int qtdtentativatransmissao { get; set; }
    }
}
