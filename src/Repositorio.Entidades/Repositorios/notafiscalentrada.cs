/*
 * Maps each row of the public.notafiscalentrada table to a plain entity whose properties bind to
 * same-named columns.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("notafiscalentrada", Schema = "public")]
    public class notafiscalentrada
    {
        /// <summary>
        /// id alone forms the primary key; Order 0 only sets its position if more key columns are
        /// added.
        /// </summary>
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public string fornecedor { get; set; }
        public int numero { get; set; }
        public DateTime dtemissao { get; set; }
    }
}
