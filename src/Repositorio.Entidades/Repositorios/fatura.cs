/*
 * Maps public.fatura, the invoice keyed by grupo, empresa, filial, unidade and sequencia, with its
 * composition, cancellation date and user.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("fatura", Schema = "public")]
    public class fatura
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public int filial { get; set; }
        [Key, Column(Order = 3)]
        public int unidade { get; set; }
        /// <summary>
        /// sequencia is an int here, unlike the long sequences used by the queue tables.
        /// </summary>
        [Key, Column(Order = 4)]
        public int sequencia { get; set; }
        public int composicao { get; set; }
        /// <summary>
        /// Nullable; a null means no cancellation date is recorded.
        /// </summary>
        public DateTime? dtcancelamento { get; set; }
        public int codigousuario { get; set; }
    }
}
