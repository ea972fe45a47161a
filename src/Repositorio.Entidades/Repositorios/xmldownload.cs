/*
 * Maps manutencao.xmldownload, a queue of access keys to download identified by sequencia. The
 * situacao codes are those in the summary, mensagem holds result text, and dtalt is nullable.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>XML a baixar pela chave de acesso (situacao 1 pendente, 2 baixado, 3 erro).</summary>
    [Table("xmldownload", Schema = "manutencao")]
    public class xmldownload
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        /// <summary>
        /// The access key to download, scoped by the grupo, empresa and filial above.
        /// </summary>
        public string chaveacesso { get; set; }
        public int situacao { get; set; }
        public string mensagem { get; set; }
        public DateTime? dtalt { get; set; }
    }
}
