using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Resultado de checagem do motorista a enviar ao sistema de Medicina e Segurança Senior (situacaoenvio 1 pendente, 2 enviado, 3 erro).</summary>
    [Table("integracaomotoristamedsegsenior", Schema = "public")]
    public class integracaomotoristamedsegsenior
    {
        [Key, Column(Order = 0)]
        public long id { get; set; }
        public int situacaoenvio { get; set; }
        public DateTime dtinc { get; set; }
        public DateTime dtliberacao { get; set; }
        public string cnpjcpfcodigo { get; set; }
        public int tipochecagem { get; set; }
        public string mensagemretorno { get; set; }
        public DateTime? dtenvio { get; set; }
        public DateTime? dtalt { get; set; }
        public string xmlenvio { get; set; }
        public string xmlretorno { get; set; }
    }
}
