/*
 * Maps a pre-note item keyed by idnota and sequenciaitem. TransformaPreItemEmNotaFiscalSimplesItem
 * copies its sequenciaitem and data fields but takes the key columns from the pre-note instead.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("pre_notafiscalsimples_item", Schema = "public")]
    public class pre_notafiscalsimples_item
    {
        [Key, Column(Order = 0)]
        public long idnota { get; set; }
        [Key, Column(Order = 1)]
        public int sequenciaitem { get; set; }
        /// <summary>
        /// grupo through diferenciadorsequencia are stored here but are not read by that
        /// transformation.
        /// </summary>
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        public int? diferenciadorsequencia { get; set; }
        public DateTime dtinc { get; set; }
        public string produto { get; set; }
        public int? grupoproduto { get; set; }
        public int? subgrupoproduto { get; set; }
        public int? basepara { get; set; }
        public int? reduzido { get; set; }
        public int? centrocusto { get; set; }
        public string complementodescricaoproduto { get; set; }
        public decimal quantidade { get; set; }
        public decimal? valorunitario { get; set; }
        public decimal? valortotal { get; set; }
        /// <summary>
        /// Non-nullable, unlike valorunitario and valortotal, so it always holds a value to copy.
        /// </summary>
        public decimal valordesconto { get; set; }
        public int? tipocombustivel { get; set; }
        public int? bombacombustivel { get; set; }
    }
}
