using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Solicitação de download de documentos do SAC; excluída (com os seus documentos e logs) ao expirar.</summary>
    [Table("sac_solicitacaodownload", Schema = "manutencao")]
    public class sac_solicitacaodownload
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public DateTime dtexpira { get; set; }
    }
}
