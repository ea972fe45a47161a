/*
 * Maps the report parameters of an export schedule, with the same date fields as the destination
 * parameters but no send type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Parâmetro do relatório num horário de exportação de documento.</summary>
    [Table("exportacaodocumento_horario_parametro", Schema = "public")]
    public class exportacaodocumento_horario_parametro
    {
        /// <summary>
        /// Identity key set by the database on insert.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        /// <summary>
        /// Links the parameter to its schedule.
        /// </summary>
        public long idexportacaodocumentohorario { get; set; }
        public string nomeparametro { get; set; }
        public string valorparametro { get; set; }
        public int? tipoparametro { get; set; }
        public int? tipodata { get; set; }
        public int? quantidadedias { get; set; }
        public string mascaradata { get; set; }
    }
}
