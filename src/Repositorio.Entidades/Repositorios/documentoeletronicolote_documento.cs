/*
 * Maps public.documentoeletronicolote_documento, one document inside an electronic-document lot,
 * keyed by grupo, empresa, uf, tipodocumento, numerolote and sequencia.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Documento de um lote (situacao 1 gerado, 2 transmitido, 3 autorizado, 4 rejeitado).</summary>
    [Table("documentoeletronicolote_documento", Schema = "public")]
    public class documentoeletronicolote_documento
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        /// <summary>
        /// uf is a text part of the key, so the same lot number can repeat across states and
        /// document types.
        /// </summary>
        [Key, Column(Order = 2)]
        public string uf { get; set; }
        [Key, Column(Order = 3)]
        public int tipodocumento { get; set; }
        [Key, Column(Order = 4)]
        public long numerolote { get; set; }
        /// <summary>
        /// Position of the document within its lot; the last part of the key.
        /// </summary>
        [Key, Column(Order = 5)]
        public int sequencia { get; set; }
        /// <summary>
        /// These columns identify the document itself, apart from the lot key above.
        /// </summary>
        public int filialdocumento { get; set; }
        public int unidadedocumento { get; set; }
        public int diferenciadornumerodocumento { get; set; }
        public int seriedocumento { get; set; }
        public long numerosequenciadocumento { get; set; }
        public string cnpjcpfcodigoemissordocumento { get; set; }
        /// <summary>
        /// Access key stored as text.
        /// </summary>
        public string chaveacesso { get; set; }
        public string descricaostatusresposta { get; set; }
        public int situacao { get; set; }
        /// <summary>
        /// Int flag, not nullable.
        /// </summary>
        public int sincronizarsefaz { get; set; }
        public int? tipoinclusao { get; set; }
        public DateTime dtinc { get; set; }
        /// <summary>
        /// Five delivery status columns; situacaocopiapdf is distinct from situacaoenviocopiapdf.
        /// </summary>
        public int situacaoenvioemail { get; set; }
        public int situacaoenvioemailpdf { get; set; }
        public int situacaoenviocopiaxml { get; set; }
        public int situacaoenviocopiapdf { get; set; }
        public int situacaocopiapdf { get; set; }
    }
}
