/*
 * Maps a pre-note row keyed by id, the source that notafiscalsimples and notafiscalsimples_item
 * copy from. The item calculations multiply valorunitario, valortotal and valordesconto by a rate
 * passed in by the caller. The note transformation copies valortotal and valorapagar unchanged.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("pre_notafiscalsimples", Schema = "public")]
    public class pre_notafiscalsimples
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        public string fornecedor { get; set; }
        public int? numero { get; set; }
        public DateTime dtemissao { get; set; }
        public string veiculo { get; set; }
        public int? hodometro { get; set; }
        public int? condicaopagamento { get; set; }
        /// <summary>
        /// Nullable here, though the matching notafiscalsimples key column is not; both
        /// transformations turn null into 0.
        /// </summary>
        public int? diferenciadorsequencia { get; set; }
        public int? formapagamento { get; set; }
        public string motorista { get; set; }
        public int? tipofrota { get; set; }
        public int? empresalocado { get; set; }
        public int? filiallocado { get; set; }
        public int? unidadelocado { get; set; }
        public int? filialproprietaria { get; set; }
        public string cnpjcpfcodigoveiculo { get; set; }
        public DateTime dtinc { get; set; }
        public DateTime dtentrada { get; set; }
        public int tipodocumento { get; set; }
        public int codigousuario { get; set; }
        public int usuarioemissor { get; set; }
        public int semaforo { get; set; }
        public int moedautilizada { get; set; }
        public int status { get; set; }
        public decimal? valorapagar { get; set; }
        public decimal? valortotal { get; set; }
        public decimal? valordesconto { get; set; }
        public decimal? valorunitario { get; set; }
        /// <summary>
        /// In both calculaValores helpers this value, not the pre-item quantity, becomes the item
        /// quantity.
        /// </summary>
        public decimal quantidadetotalcombustivel { get; set; }
        public string complementodescricaoproduto { get; set; }
        public int? tipocombustivel { get; set; }
    }
}
