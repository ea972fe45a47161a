/*
 * Entity for the ediprogramacao_log table, keyed on id, with a convenience constructor that fills
 * the programação sequence and the message text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Mensagem do log de uma programação de EDI (sequencia da programação).</summary>
    [Table("ediprogramacao_log", Schema = "public")]
    public class EdiProgramacao_Log
    {
        public EdiProgramacao_Log() { }

        /// <summary>
        /// Sets only sequencia and mensagem; id stays 0 and dtinc stays DateTime.MinValue unless
        /// they are set afterwards.
        /// </summary>
        public EdiProgramacao_Log(int sequencia, string mensagem)
        {
            this.sequencia = sequencia;
            this.mensagem = mensagem;
        }

        [Key, Column(Order = 0)]
        public long id { get; set; }
        public int sequencia { get; set; }
        public string mensagem { get; set; }
        public DateTime dtinc { get; set; }
    }
}
