/*
 * Maps one document inside an MDF-e using a thirteen-column key. The first seven columns have the
 * same names and order as the manifestoeletronico key. Six more columns, tipodocumento through
 * numerodocumento, extend it to identify the linked document entry.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Documento (CT-e, NF-e) de um MDF-e, com a situação dos e-mails do MDF-e para o destinatário do documento.</summary>
    [Table("manifestoeletronico_composicao", Schema = "public")]
    public class manifestoeletronico_composicao
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public int filial { get; set; }
        [Key, Column(Order = 3)]
        public int unidade { get; set; }
        [Key, Column(Order = 4)]
        public int diferenciadornumero { get; set; }
        [Key, Column(Order = 5)]
        public int serie { get; set; }
        [Key, Column(Order = 6)]
        public int numero { get; set; }
        [Key, Column(Order = 7)]
        public int tipodocumento { get; set; }
        [Key, Column(Order = 8)]
        public int filialdocumento { get; set; }
        [Key, Column(Order = 9)]
        public int unidadedocumento { get; set; }
        [Key, Column(Order = 10)]
        public int diferenciadornumerodocumento { get; set; }
        [Key, Column(Order = 11)]
        public int seriedocumento { get; set; }
        [Key, Column(Order = 12)]
        public int numerodocumento { get; set; }
        /// <summary>
        /// Three separate int states per row, so the XML, PDF and cancellation e-mails are tracked
        /// independently of each other.
        /// </summary>
        public int situacaoenvioemailxml { get; set; }
        public int situacaoenvioemailpdf { get; set; }
        public int situacaoenvioemailcancelamento { get; set; }
    }
}
