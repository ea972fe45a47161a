using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("aboutjetclass", Schema = "public")]
    public class aboutjetclass
    {
        public string versaosistema { get; set; }
        public string releasesistema { get; set; }
        public string subreleasesistema { get; set; }
        /// <summary>URL do servidor de impressão (DratevioIWS), que sincroniza o armazenamento.</summary>
        public string urlwsimpressao { get; set; }
    }
}
