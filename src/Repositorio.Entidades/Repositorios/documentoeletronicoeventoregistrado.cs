/*
 * Maps public.documentoeletronicoeventoregistrado, with one row per event on an electronic
 * document. Each row is keyed by a long sequence and carries the lot, the document's location, its
 * status and a delivery flag for each channel.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Evento de documento eletrônico registrado, transmitido num lote de tipodocumento 143 (situacaoevento 1 pendente, 3 processado).</summary>
    [Table("documentoeletronicoeventoregistrado", Schema = "public")]
    public class documentoeletronicoeventoregistrado
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        /// <summary>
        /// Nullable, so an event row can exist with no lot number.
        /// </summary>
        public long? numerolote { get; set; }
        public int grupodocumento { get; set; }
        public int empresadocumento { get; set; }
        public string ufemissordocumento { get; set; }
        public int filialdocumento { get; set; }
        public int unidadedocumento { get; set; }
        public long numerosequenciadocumento { get; set; }
        public int tipodocumento { get; set; }
        /// <summary>
        /// Holds an enuevento value as a plain int, so converting between the two depends on the
        /// enum numbers staying unchanged.
        /// </summary>
        public int evento { get; set; }
        public int tipoevento { get; set; }
        public int? tipoinclusao { get; set; }
        public int situacaoevento { get; set; }
        public string descricaostatusresposta { get; set; }
        public DateTime dtinc { get; set; }
        /// <summary>
        /// Four separate delivery statuses, one for each e-mail and copy channel, each tracked on
        /// its own.
        /// </summary>
        public int situacaoenvioemail { get; set; }
        public int situacaoenvioemailpdf { get; set; }
        public int situacaoenviocopiaxml { get; set; }
        public int situacaoenviocopiapdf { get; set; }

        /// <summary>
        /// Members have explicit numbers, so reordering them leaves stored data intact but
        /// renumbering would not.
        /// </summary>
        public enum enuevento
        {
            ManifestacaoDestinatario_ErroInterno = 1,
            EventoMDfe_EncerramentoSEFAZ = 2,
            EventoPendenteCte_CancelamentoSEFAZ = 3,
            EventoMDF_Cancelamento = 4
        }
    }
}
