/*
 * Maps one parameter of an export destination, with a name and value plus nullable fields for
 * type, date kind, day count, date mask and send type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Parâmetro enviado ao web service de um destino de exportação de documento.</summary>
    [Table("exportacaodocumento_destino_parametro", Schema = "public")]
    public class exportacaodocumento_destino_parametro
    {
        /// <summary>
        /// Identity column assigned by the database on insert.
        /// </summary>
        [Key, Column(Order = 0), DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long id { get; set; }
        public long idexportacaodocumentodestino { get; set; }
        public string nomeparametro { get; set; }
        public string valorparametro { get; set; }
        public int? tipoparametro { get; set; }
        public int? tipodata { get; set; }
        /// <summary>
        /// quantidadedias and mascaradata are nullable, so a row may omit them.
        /// </summary>
        public int? quantidadedias { get; set; }
        public string mascaradata { get; set; }
        public int? tipoparametroenvio { get; set; }
    }
}
