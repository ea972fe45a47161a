/*
 * Maps a recipient-manifestation row keyed by sequencia. It carries an access key and tracks the
 * XML download through an int flag and a count of attempts.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("manifestacaodestinatario", Schema = "public")]
    public class manifestacaodestinatario
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        public string chaveacesso { get; set; }
        public int efetuadordownloadxml { get; set; }
        /// <summary>
        /// Non-nullable counter, starting at 0 on a new instance.
        /// </summary>
        public int qtdtentativadownloadxml { get; set; }
    }
}
