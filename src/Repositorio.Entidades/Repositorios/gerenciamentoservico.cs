/*
 * Maps a row of gerenciamentoservico in the manutencao schema rather than public, keyed by
 * codigoservico.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("gerenciamentoservico", Schema = "manutencao")]
    public class gerenciamentoservico
    {
        [Key, Column(Order = 0)]
        public int codigoservico { get; set; }
        public string descricao { get; set; }
        public string nome { get; set; }
        public string versao { get; set; }
        /// <summary>
        /// Nullable, so a row can exist without any last-run timestamp.
        /// </summary>
        public DateTime? dtultimaexecucao { get; set; }
    }
}
