using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Modelo de e-mail de um tipo de documento e finalidade (variáveis {coluna} do documento).</summary>
    [Table("conteudoemail_configuracao", Schema = "public")]
    public class Conteudoemail_configuracao
    {
        [Key, Column(Order = 0)]
        public int tipodocumento { get; set; }
        [Key, Column(Order = 1)]
        public int idconteudoemailfinalidade { get; set; }
        public string assunto { get; set; }
        public string conteudoemail { get; set; }
    }
}
