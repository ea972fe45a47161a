/*
 * Maps an error message recorded against a pre-note. idnota is a plain column, not the key, so
 * many error rows can share the same idnota.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("pre_notafiscalsimples_erro", Schema = "public")]
    public class pre_notafiscalsimples_erro
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public long idnota { get; set; }
        public string mensagem { get; set; }
        public int? tipo { get; set; }
        public int? tiporegra { get; set; }
        public DateTime dtinc { get; set; }
    }
}
