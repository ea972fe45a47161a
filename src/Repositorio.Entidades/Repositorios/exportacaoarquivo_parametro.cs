/*
 * Maps arquivo.exportacaoarquivo_parametro, name and value pairs linked to a queue entry through
 * idexportacaoarquivo, with an optional type code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Parâmetro enviado com o arquivo ao web service.</summary>
    [Table("exportacaoarquivo_parametro", Schema = "arquivo")]
    public class exportacaoarquivo_parametro
    {
        public long idexportacaoarquivo { get; set; }
        public string nome { get; set; }
        public string valor { get; set; }
        public int? tipo { get; set; }
    }
}
