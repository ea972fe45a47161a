/*
 * Entity Framework mapping of public.redespachocontratado, one row per contracted redispatch. The
 * key is six columns, grupo, empresa, filial, unidade, diferenciadornumero and numero, in that
 * Column order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Redespacho contratado.</summary>
    [Table("redespachocontratado", Schema = "public")]
    public class redespachocontratado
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
        /// The last two key columns are nullable, unlike the four before them.
        /// </summary>
        [Key, Column(Order = 4)]
        public int? diferenciadornumero { get; set; }
        [Key, Column(Order = 5)]
        public long? numero { get; set; }
        /// <summary>
        /// Nullable, so a row may have no emission date.
        /// </summary>
        public DateTime? dtemissao { get; set; }
    }
}
