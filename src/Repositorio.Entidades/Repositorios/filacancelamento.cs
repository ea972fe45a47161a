/*
 * Maps public.filacancelamento, a queued cancellation keyed by a long sequence. It names the
 * document, the requesting user and the justification, and records the status, a message and the
 * change date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Fila de cancelamento de documentos (situacao 1 pendente, 2 cancelado, 3 erro; numero = sequência do PEF ou do gerenciamento de risco).</summary>
    [Table("filacancelamento", Schema = "public")]
    public class filacancelamento
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        public int tipodocumento { get; set; }
        public int diferenciadornumero { get; set; }
        public int serie { get; set; }
        /// <summary>
        /// A long, so it can hold sequence values beyond the int range.
        /// </summary>
        public long numero { get; set; }
        public string cnpjcpfcodigoemissor { get; set; }
        public int usuario { get; set; }
        public string justificativa { get; set; }
        public int situacao { get; set; }
        /// <summary>
        /// mensagem and dtalt record the outcome; dtalt is nullable.
        /// </summary>
        public string mensagem { get; set; }
        public DateTime? dtalt { get; set; }
    }
}
