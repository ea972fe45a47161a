/*
 * Maps an exchange-rate row keyed by moeda and data, so each currency holds one decimal valor per
 * DateTime value.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("moeda_cambio", Schema = "public")]
    public class moeda_cambio
    {
        [Key, Column(Order = 0)]
        public int moeda { get; set; }
        [Key, Column(Order = 1)]
        public DateTime data { get; set; }
        public decimal valor { get; set; }
    }
}
