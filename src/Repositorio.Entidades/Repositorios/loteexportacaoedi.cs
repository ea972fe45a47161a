/*
 * Maps an EDI batch row whose key is grupo, empresa and sequencia. filial and unidade are stored
 * outside the key, so sequencia must be unique within each grupo and empresa pair.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Lote de geração de EDI.</summary>
    [Table("loteexportacaoedi", Schema = "public")]
    public class loteexportacaoedi
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public long sequencia { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        public int usuarioinclusao { get; set; }
        public string nomearquivo { get; set; }
        public int origem { get; set; }
        /// <summary>
        /// tipoarquivo is the only nullable column. Every other field reads as its type's default
        /// on a new instance until set.
        /// </summary>
        public int? tipoarquivo { get; set; }
        public int tipogeracao { get; set; }
        public int situacao { get; set; }
        public DateTime dtinc { get; set; }
    }
}
