/*
 * Maps public.unidade_parametro, the settings of a unidade for one document type. The key runs
 * grupo, empresa, filial, unidade, tipodocumento, so a unit holds one row per document type. The
 * int flags govern electronic emission and the sending of XML and PDF after authorization, each
 * with a cce counterpart. The non-nullable ones always hold a value; the nullable ones may be
 * absent.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("unidade_parametro", Schema = "public")]
    public class unidade_parametro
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
        public int tipodocumento { get; set; }
        public int? condicaopagamento { get; set; }
        public int? diferenciadornumeropadrao { get; set; }
        public int emitirdocumentoeletronico { get; set; }
        public int? emitirdocumentoeletronicocce { get; set; }
        public int? enviarxmlaposautorizacao { get; set; }
        public int? enviarxmlaposautorizacaocce { get; set; }
        public int? enviarpdfaposautorizacao { get; set; }
        public int? enviarpdfaposautorizacaocce { get; set; }
        /// <summary>
        /// Non-nullable like emitirdocumentoeletronico, so every row must set it.
        /// </summary>
        public int encerrarsetiveranterioremaberto { get; set; }
    }
}
