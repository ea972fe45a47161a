/*
 * Maps per-company parameters for each document type, keyed by grupo, empresa and tipodocumento.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("empresa_parametro", Schema = "public")]
    public class empresa_parametro
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public int tipodocumento { get; set; }
        /// <summary>
        /// Int flags and values for driver lookup and for EDI cost center use.
        /// </summary>
        public int buscarmotorista { get; set; }
        public int utilizarcentrocustoedictf { get; set; }
        public int valorutilizaredictf { get; set; }
        /// <summary>
        /// The only nullable setting; null means no value is set.
        /// </summary>
        public int? reduzido1 { get; set; }
    }
}
