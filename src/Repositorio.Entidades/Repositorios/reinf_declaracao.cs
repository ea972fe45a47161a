/*
 * Maps public.reinf_declaracao, one EFD-REINF declaration per idreinfdeclaracao, with optional
 * grupo, empresa and including user.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Declaração da EFD-REINF (situacao 2 fechamento transmitido aguardando retorno, 3 fechada).</summary>
    [Table("reinf_declaracao", Schema = "public")]
    public class reinf_declaracao
    {
        [Key, Column(Order = 0)]
        public long idreinfdeclaracao { get; set; }
        public int? grupo { get; set; }
        public int? empresa { get; set; }
        /// <summary>
        /// Non-nullable, so every row carries a situacao code such as the 2 or 3 given in the
        /// summary.
        /// </summary>
        public int situacao { get; set; }
        public long? usuarioinclusao { get; set; }
        public int qtdtentativatransmissao { get; set; }
    }
}
