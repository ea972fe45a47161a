/*
 * Maps produtoorigem to produto for each grupo, empresa and cnpjcpfcodigo. Those four columns form
 * the key, so each combination resolves to a single produto value.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("produto_clifor_fornecedor", Schema = "public")]
    public class produto_clifor_fornecedor
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public string cnpjcpfcodigo { get; set; }
        [Key, Column(Order = 3)]
        public string produtoorigem { get; set; }
        public string produto { get; set; }
    }
}
