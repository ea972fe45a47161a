using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Falha ao gerar um arquivo de uma solicitação de download do SAC (lido 1 sim, 2 não).</summary>
    [Table("sac_solicitacaodownloadlog", Schema = "manutencao")]
    public class sac_solicitacaodownloadlog
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public long idsolicitacaodownload { get; set; }
        public long? idsolicitacaodownloaddoc { get; set; }
        public int tipolog { get; set; }
        public string mensagem { get; set; }
        public int lido { get; set; }
        public DateTime dtinc { get; set; }
    }
}
