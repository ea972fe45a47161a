/*
 * Maps public.gerardocumentoautomatico, a request to generate documents automatically. It holds
 * the issuing user, the document type and an optional location, followed by one int flag for each
 * kind of document to generate.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("gerardocumentoautomatico", Schema = "public")]
    public class gerardocumentoautomatico
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public int usuariocodigoemissor { get; set; }
        public int tipodocumento { get; set; }
        /// <summary>
        /// The location fields are nullable, so a request may arrive without a known document.
        /// </summary>
        public int? grupo { get; set; }
        public int? empresa { get; set; }
        public int? filial { get; set; }
        public int? unidade { get; set; }
        public int? diferenciadornumero { get; set; }
        public int? serie { get; set; }
        public int? numero { get; set; }
        /// <summary>
        /// origem and agrupador are required ints.
        /// </summary>
        public int origem { get; set; }
        public int agrupador { get; set; }
        public int dratevioi { get; set; }
        public int gerardocumentoapartirxmlmdfe { get; set; }
        /// <summary>
        /// Each gerar column is a separate int flag, so one request can ask for several kinds of
        /// document at once.
        /// </summary>
        public int gerarconhecimento { get; set; }
        public int gerarnotafiscalservico { get; set; }
        public int gerarredespachorecebido { get; set; }
        public int gerarmanifesto { get; set; }
        public int gerarmdfe { get; set; }
        public int gerarpef { get; set; }
        public int gerarafretamento { get; set; }
        public int gerartransporte { get; set; }
        public int gerarredespacho { get; set; }
        public int gerarprogramacaoembarque { get; set; }
        public int gerarprogramacaoembarquevazio { get; set; }
        public int gerargerenciamentorisco { get; set; }
        /// <summary>
        /// Access key as text.
        /// </summary>
        public string chaveacesso { get; set; }
        /// <summary>
        /// Required insertion date.
        /// </summary>
        public DateTime dtinc { get; set; }
    }
}
