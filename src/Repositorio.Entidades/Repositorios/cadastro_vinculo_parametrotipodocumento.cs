/*
 * Maps per-document-type parameters for a registry entry's link to a company, keyed by grupo,
 * empresa, cnpjcpfcodigo, tipovinculo and tipodocumento.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("cadastro_vinculo_parametrotipodocumento", Schema = "public")]
    public class cadastro_vinculo_parametrotipodocumento
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        /// <summary>
        /// The key mixes integer and text parts, and Entity Framework orders them by Column Order,
        /// so a lookup takes five values in this sequence.
        /// </summary>
        [Key, Column(Order = 2)]
        public string cnpjcpfcodigo { get; set; }
        [Key, Column(Order = 3)]
        public int tipovinculo { get; set; }
        [Key, Column(Order = 4)]
        public int tipodocumento { get; set; }
        /// <summary>
        /// Every setting below is nullable, so a row may carry only some of them.
        /// </summary>
        public int? formapagamento1 { get; set; }
        /// <summary>
        /// The fields ending in importacaopedagio group the defaults for toll import; only the
        /// product among them is text.
        /// </summary>
        public string produtopadraoimportacaopedagio { get; set; }
        public int? grupoprodutopadraoimportacaopedagio { get; set; }
        public int? subgrupoprodutopadraoimportacaopedagio { get; set; }
        public int? baseparaimportacaopedagio { get; set; }
        public int? reduzidoimportacaopedagio { get; set; }
        public int? centrocustoimportacaopedagio { get; set; }
    }
}
