/*
 * Maps the status row of one scheduled export run. It links destination and schedule ids to the
 * file produced, the reports, the EDI export lot and the error message.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Situação da execução de um horário de exportação de documento para um destino.</summary>
    [Table("exportacaodocumento_destino_horario_status", Schema = "public")]
    public class exportacaodocumento_destino_horario_status
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public long idexportacaodocumentodestino { get; set; }
        public long idexportacaodocumentohorario { get; set; }
        /// <summary>
        /// Nullable link to the export queue entry.
        /// </summary>
        public long? idexportacaoarquivo { get; set; }
        public DateTime? dthoraexecucao { get; set; }
        /// <summary>
        /// A second execution timestamp for regeneration, kept separate from dthoraexecucao.
        /// </summary>
        public DateTime? dthoraexecucaoregeracao { get; set; }
        public string nomearquivo { get; set; }
        public long? idrelatorio { get; set; }
        public long? idrelatorioupload { get; set; }
        public string urllatromi { get; set; }
        /// <summary>
        /// grupo, empresa and id together reference the EDI export lot, and each of them is
        /// nullable.
        /// </summary>
        public int? grupoloteexportacaoedi { get; set; }
        public int? empresaloteexportacaoedi { get; set; }
        public long? idloteexportacaoedi { get; set; }
        public int situacaoarquivo { get; set; }
        /// <summary>
        /// Int flags for regeneration and for whether the run has been viewed.
        /// </summary>
        public int regerar { get; set; }
        public int visualizado { get; set; }
        public string mensagemerro { get; set; }
        /// <summary>
        /// Both audit timestamps are nullable.
        /// </summary>
        public DateTime? dtinc { get; set; }
        public DateTime? dtalt { get; set; }
    }
}
