/*
 * Maps one pre-export batch keyed by id. It combines optional document filters, the delivery
 * choice, and settings for each delivery route: e-mail fields, a local export directory and FTP
 * connection data. Apart from id, grupo, empresa, filial, unidade, tipoenvio, situacao and dtinc,
 * every column is nullable or text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Pré-exportação: conjunto de documentos a gerar e exportar juntos.</summary>
    [Table("preexportacaoarquivo", Schema = "public")]
    public class preexportacaoarquivo
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        /// <summary>
        /// These document filter columns are each nullable and independent of one another.
        /// </summary>
        public int? tipodocumento { get; set; }
        public int? diferenciadornumero { get; set; }
        public int? serie { get; set; }
        public long? numerosequencia { get; set; }
        public string cnpjcpfcodigo { get; set; }
        public DateTime? dtemissao { get; set; }
        public int? usuarioinclusao { get; set; }
        public string descricao { get; set; }
        public int tipoenvio { get; set; }
        public int situacao { get; set; }
        public long? idexportacaoarquivo { get; set; }
        public int? agruparpdf { get; set; }
        public int? compactar { get; set; }
        public string identificadordownload { get; set; }
        public string emaildestinatario { get; set; }
        public string emailretorno { get; set; }
        public string emailassunto { get; set; }
        public string emailconteudo { get; set; }
        public string emailcopia { get; set; }
        public string emailcopiaoculta { get; set; }
        public int? enviarurl { get; set; }
        public string diretorioexportacao { get; set; }
        /// <summary>
        /// FTP settings are stored alongside the e-mail ones, and nothing in this class ties which
        /// group applies to tipoenvio.
        /// </summary>
        public string ftpservidor { get; set; }
        public int? ftpporta { get; set; }
        public string ftpusuario { get; set; }
        public string ftpsenha { get; set; }
        public string ftpcaminhopasta { get; set; }
        public int? ftptipoconexao { get; set; }
        public DateTime dtinc { get; set; }
        public DateTime? dtalt { get; set; }
    }
}
