/*
 * Maps arquivo.exportacaoarquivo_log, message rows linked to a queue entry through
 * idexportacaoarquivo, each with its insertion date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Mensagem do envio de um registro da fila.</summary>
    [Table("exportacaoarquivo_log", Schema = "arquivo")]
    public class exportacaoarquivo_log
    {
        public long idexportacaoarquivo { get; set; }
        public string mensagem { get; set; }
        public DateTime dtinc { get; set; }
    }
}
