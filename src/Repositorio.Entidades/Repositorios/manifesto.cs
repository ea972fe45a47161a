using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("manifesto", Schema = "public")]
    public class manifesto
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public int sequencia { get; set; }
        public string veiculo { get; set; }
        public string carreta { get; set; }
        public string motorista { get; set; }
        public DateTime dtemissao { get; set; }
        public int codigousuario { get; set; }
    }
}
