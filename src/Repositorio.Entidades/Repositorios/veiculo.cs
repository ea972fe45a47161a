/*
 * Maps public.veiculo keyed by placa. tipoveiculo, empresalocado, filiallocado and unidadelocado
 * together match the key of tipoveiculo_centrocusto, and the vehicle also stores its own
 * centrocusto. Every column except placa may be null.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("veiculo", Schema = "public")]
    public class veiculo
    {
        [Key, Column(Order = 0)]
        public string placa { get; set; }
        public int? tipoveiculo { get; set; }
        public int? empresalocado { get; set; }
        public int? filiallocado { get; set; }
        public int? unidadelocado { get; set; }
        public int? tipofrota { get; set; }
        public string proprietario { get; set; }
        public int? filial { get; set; }
        public int? centrocusto { get; set; }
        public decimal? mediaconsumofabrica { get; set; }
    }
}
