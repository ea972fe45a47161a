/*
 * Maps the name and value pairs recorded for one export run, linked through
 * idexportdocdesthorstat.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Valor de parâmetro usado numa execução de exportação de documento.</summary>
    [Table("exportacaodocumento_destino_horario_status_parametro", Schema = "public")]
    public class exportacaodocumento_destino_horario_status_parametro
    {
        /// <summary>
        /// Identity key assigned by the database; Entity Framework fills it after insert, so new
        /// rows leave it at 0.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        public long idexportdocdesthorstat { get; set; }
        public string nome { get; set; }
        public string valor { get; set; }
    }
}
