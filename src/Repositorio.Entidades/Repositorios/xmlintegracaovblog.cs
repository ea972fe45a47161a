using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>CT-e recebido da integração ZENRIVIK: pendências de download das NF-e e de envio do CT-e de subcontratação.</summary>
    [Table("xmlintegracaovblog", Schema = "public")]
    public class xmlintegracaovblog
    {
        [Key, Column(Order = 0)]
        public string chaveacessocte { get; set; }
        public int downloadxmlnfe { get; set; }
        public int enviarctesubcontratacao { get; set; }
        public DateTime dtinc { get; set; }
        public DateTime? dtalt { get; set; }
    }
}
