/*
 * Maps an imported order row keyed by a string id. The raw order is kept as text in jsonpedido,
 * and processing progress is kept in situacao and mensagem.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Pedido importado da CYVELOR (situacao 1 pendente, 2 coleta gerada e informada, 3 erro).</summary>
    [Table("integracaocyvelor_pedido", Schema = "public")]
    public class integracaocyvelor_pedido
    {
        [Key, Column(Order = 0)]
        public string id { get; set; }
        public string jsonpedido { get; set; }
        public int situacao { get; set; }
        public string mensagem { get; set; }
        public DateTime dtinc { get; set; }
        /// <summary>
        /// dtinc is required while dtalt is nullable, so an unchanged row has no alteration date.
        /// </summary>
        public DateTime? dtalt { get; set; }
    }
}
