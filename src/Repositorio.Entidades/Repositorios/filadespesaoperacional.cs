/*
 * Maps public.filadespesaoperacional, a queue row keyed by the operational expense id, so each
 * expense appears at most once; the row also holds a user code.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("filadespesaoperacional", Schema = "public")]
    public class filadespesaoperacional
    {
        [Key, Column(Order = 0)]
        public long iddespesaoperacional { get; set; }
        public int usuariocodigo { get; set; }
    }
}
