/*
 * Maps manutencao.filaexecucaoscript_log, log messages for a script queue item linked by
 * idfilaexecucaoscript, each with a log type and insertion date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("filaexecucaoscript_log", Schema = "manutencao")]
    public class filaexecucaoscript_log
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public long idfilaexecucaoscript { get; set; }
        public string mensagem { get; set; }
        public int tipolog { get; set; }
        public DateTime dtinc { get; set; }
    }
}
