/*
 * Maps a pre-registered client invoice row keyed by a long id. It holds sender and recipient
 * identification, series and number, issue date, and optional volumes, weight and total value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("pre_notafiscalcliente", Schema = "public")]
    public class pre_notafiscalcliente
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        /// <summary>
        /// sequenciaprogramacao and identificador are plain columns, not part of the key.
        /// </summary>
        public int sequenciaprogramacao { get; set; }
        public string identificador { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        public string cnpjremetente { get; set; }
        public string cnpjdestinatario { get; set; }
        public string razaodestinatario { get; set; }
        public string cidadedestinatario { get; set; }
        public string ufdestinatario { get; set; }
        /// <summary>
        /// serie is stored as text, while numero is an int.
        /// </summary>
        public string serie { get; set; }
        public int numero { get; set; }
        public DateTime dtemissao { get; set; }
        public decimal? volumes { get; set; }
        public decimal? peso { get; set; }
        public decimal? valortotal { get; set; }
        /// <summary>
        /// A non-nullable int with no values defined in this class; a new instance reads 0.
        /// </summary>
        public int status { get; set; }
        public DateTime dtinc { get; set; }
    }
}
