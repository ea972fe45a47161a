/*
 * Maps manutencao.filaexecucaoscript, a queue of SQL commands with an execution order, retry
 * counters, a scheduled time and execution results.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("filaexecucaoscript", Schema = "manutencao")]
    public class filaexecucaoscript
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public string identificadorthread { get; set; }
        public long? idprocesso { get; set; }
        public int ordemexecucao { get; set; }
        public int bloquearproximo { get; set; }
        public int situacao { get; set; }
        /// <summary>
        /// tentativasrealizadas counts the attempts made, and quantidadetentativas holds the limit.
        /// </summary>
        public int tentativasrealizadas { get; set; }
        public int quantidadetentativas { get; set; }
        public string sqlcommand { get; set; }
        /// <summary>
        /// Required time at which to process the command.
        /// </summary>
        public DateTime dtprocessar { get; set; }
        public DateTime? dtexecucao { get; set; }
        /// <summary>
        /// Nullable duration, like dtexecucao.
        /// </summary>
        public TimeSpan? tempoexecucao { get; set; }
    }
}
