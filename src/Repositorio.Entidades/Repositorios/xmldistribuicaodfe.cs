/*
 * Maps manutencao.xmldistribuicaodfe. Each received XML is stored whole as text in conteudoxml.
 * The key pairs cnpjcpf with nsu, so an NSU is kept once per taxpayer. nomeschema, versaolayout
 * and tipoevento describe the stored document.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>XML recebido da distribuição DF-e da sefaz, por CNPJ e NSU.</summary>
    [Table("xmldistribuicaodfe", Schema = "manutencao")]
    public class xmldistribuicaodfe
    {
        [Key, Column(Order = 0)]
        public string cnpjcpf { get; set; }
        [Key, Column(Order = 1)]
        public string nsu { get; set; }
        public string nomeschema { get; set; }
        public string chaveacesso { get; set; }
        public string versaolayout { get; set; }
        public string tipoevento { get; set; }
        public string conteudoxml { get; set; }
        /// <summary>
        /// Inclusion date, non-nullable, so every stored XML records when it arrived.
        /// </summary>
        public DateTime dtinc { get; set; }
    }
}
