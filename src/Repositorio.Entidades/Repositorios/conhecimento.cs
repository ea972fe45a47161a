/*
 * Maps public.conhecimento, the CT-e record keyed by seven integer columns from grupo to numero,
 * with its status, access keys and parties.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>CT-e (situacaocte 1 pendente de lote, 2 em lote, 3 autorizado).</summary>
    [Table("conhecimento", Schema = "public")]
    public class conhecimento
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
        /// <summary>
        /// serie is part of the key, so two CT-e with the same number in different series are
        /// distinct rows.
        /// </summary>
        [Key, Column(Order = 5)]
        public int serie { get; set; }
        [Key, Column(Order = 6)]
        public int numero { get; set; }
        public int? tipoinclusao { get; set; }
        public int situacaocte { get; set; }
        public DateTime dtinc { get; set; }
        public string chaveacessocte { get; set; }
        /// <summary>Chave do CT-e do contratante que este CT-e subcontrata (documento anterior).</summary>
        public string chaveacessoctesubcontratacao { get; set; }
        /// <summary>
        /// Nullable; a null means no cancellation date is recorded.
        /// </summary>
        public DateTime? dtcancelamento { get; set; }
        /// <summary>
        /// Computed columns: Entity Framework reads remetente and destinatario back from the
        /// database but never writes them, so values set here are ignored on save.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string remetente { get; set; }
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public string destinatario { get; set; }
        /// <summary>
        /// The payer is stored as a document string, not as a navigation property.
        /// </summary>
        public string cnpjcpfcodigopagadorfrete { get; set; }
        public int codigousuario { get; set; }
        /// <summary>
        /// An int flag, not a bool, so a new instance defaults to 0.
        /// </summary>
        public int emissaoeletronica { get; set; }
    }
}
