/*
 * Maps public.ediprocessado, which records each processed EDI identifier with its insertion date;
 * because the identifier is the key, each one appears only once.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("ediprocessado", Schema = "public")]
    public class ediprocessado
    {
        [Key, Column(Order = 0)]
        public string identificador { get; set; }
        public DateTime dtinc { get; set; }
    }
}
