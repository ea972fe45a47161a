/*
 * Maps public.fatura_baixalote, a batch settlement row with a long id, the document's company
 * location and an optional branch, unit and user.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("fatura_baixalote", Schema = "public")]
    public class fatura_baixalote
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filialdocumento { get; set; }
        public int unidadedocumento { get; set; }
        /// <summary>
        /// filial and unidade are nullable, unlike filialdocumento and unidadedocumento.
        /// </summary>
        public int? filial { get; set; }
        public int? unidade { get; set; }
        public int? codigousuario { get; set; }
    }
}
