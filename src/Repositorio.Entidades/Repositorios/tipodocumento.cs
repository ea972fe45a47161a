/*
 * Maps public.tipodocumento, a lookup of document type codes and descriptions. The codes match the
 * tipodocumento columns of other entities.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("tipodocumento", Schema = "public")]
    public class tipodocumento
    {
        [Key, Column(Order = 0)]
        public int codigo { get; set; }
        public string descricao { get; set; }
    }
}
