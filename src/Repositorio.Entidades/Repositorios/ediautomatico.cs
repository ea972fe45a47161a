using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>E-mail automático do EDI (MelbeLixAutomatico): texto em RTF.</summary>
    [Table("ediautomatico", Schema = "public")]
    public class ediautomatico
    {
        public string textoemail { get; set; }
    }
}
