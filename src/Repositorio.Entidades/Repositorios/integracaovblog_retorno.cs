/*
 * Maps one exchange stored in public.integracaovblog_retorno, keyed by sequencia. It holds both
 * the sent and the received XML as text, along with tipoconsulta and nsuconsulta.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("integracaovblog_retorno", Schema = "public")]
    public class integracaovblog_retorno
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public int tipoconsulta { get; set; }
        public string nsuconsulta { get; set; }
        public string xmlenvio { get; set; }
        public string xmlretorno { get; set; }
        public DateTime dtinc { get; set; }
    }
}
