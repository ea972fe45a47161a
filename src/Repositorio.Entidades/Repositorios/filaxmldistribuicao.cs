/*
 * Maps manutencao.filaxmldistribuicao, queue rows keyed by a long sequence. Each row identifies a
 * document through optional location fields, its access key, state, lot and event sequence, and
 * keeps a separate status for each delivery channel.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Fila da distribuição de XML (pasta e FTP) e da cópia do PDF dos documentos eletrônicos.</summary>
    [Table("filaxmldistribuicao", Schema = "manutencao")]
    public class filaxmldistribuicao
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public int tipodocumento { get; set; }
        public int tipo { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        /// <summary>
        /// The document location fields are all nullable, so a row may carry only some of them.
        /// </summary>
        public int? filial { get; set; }
        public int? unidade { get; set; }
        public int? diferenciadornumero { get; set; }
        public int? serie { get; set; }
        /// <summary>
        /// An int here, while other tables store document numbers as long.
        /// </summary>
        public int? numero { get; set; }
        public string cnpjcpfcodigoemissor { get; set; }
        public string chaveacesso { get; set; }
        public string uf { get; set; }
        public long? numerolote { get; set; }
        public long? sequenciaevento { get; set; }
        public string pastadestino { get; set; }
        public int situacao { get; set; }
        /// <summary>
        /// Separate statuses for folder delivery, FTP delivery and the PDF.
        /// </summary>
        public int situacaoenviodiretorio { get; set; }
        public int situacaoenvioftp { get; set; }
        public int situacaopdf { get; set; }
        /// <summary>
        /// Return message as text.
        /// </summary>
        public string mensagemretorno { get; set; }
    }
}
