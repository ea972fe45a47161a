/*
 * Maps manutencao.sac_solicitacaodownloaddocumento, one document of a SAC download request, linked
 * by idsolicitacao to sac_solicitacaodownload.id. Each of the four generated files has its own
 * situacao column and its own name and content columns. XML content is kept as text and PDF
 * content as bytes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Documento de uma solicitação de download do SAC: o XML, o XML do cancelamento, o PDF e o PDF da fatura, gerados pelo serviço.</summary>
    [Table("sac_solicitacaodownloaddocumento", Schema = "manutencao")]
    public class sac_solicitacaodownloaddocumento
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        /// <summary>
        /// Id of the owning sac_solicitacaodownload row. Log rows point back to a document through
        /// idsolicitacaodownloaddoc.
        /// </summary>
        public long idsolicitacao { get; set; }
        public int tipodocumento { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        /// <summary>
        /// Together with grupo, empresa, filial and unidade, these nullable fields identify the
        /// fiscal document. chaveacesso is a second way to identify it.
        /// </summary>
        public int? diferenciadornumero { get; set; }
        public int? serie { get; set; }
        public int? numero { get; set; }
        public string chaveacesso { get; set; }
        /// <summary>
        /// The four situacao fields are separate ints, so the XML, the cancellation XML, the PDF
        /// and the invoice PDF each carry their own state.
        /// </summary>
        public int situacaoxml { get; set; }
        public int situacaoxmlcancelamento { get; set; }
        public int situacaopdf { get; set; }
        public int situacaofatura { get; set; }
        public string nomearquivoxml { get; set; }
        public string conteudoarquivoxml { get; set; }
        public string nomearquivoxmlcancelamento { get; set; }
        public string conteudoarquivoxmlcancelamento { get; set; }
        public string nomearquivopdfdocumento { get; set; }
        public byte[] conteudoarquivopdfdocumento { get; set; }
        public string nomearquivopdffatura { get; set; }
        public byte[] conteudoarquivopdffatura { get; set; }
        /// <summary>
        /// These nullable fields locate the invoice whose PDF goes into conteudoarquivopdffatura.
        /// The invoice has its own filial, unidade, diferenciadornumero, sequencia and numero.
        /// </summary>
        public int? filialfatura { get; set; }
        public int? unidadefatura { get; set; }
        public int? diferenciadornumerofatura { get; set; }
        public int? sequenciafatura { get; set; }
        public int? numerofatura { get; set; }
    }
}
