/*
 * Maps public.xmlemissaonotafiscalentrada, rows keyed by sequencia. Each row holds an access key,
 * a message, a user code, two status codes (situacaoemissao and situacaoexcluir) and a required
 * inclusion date.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("xmlemissaonotafiscalentrada", Schema = "public")]
    public class xmlemissaonotafiscalentrada
    {
        [Key, Column(Order = 0)]
        public long sequencia { get; set; }
        public string chaveacesso { get; set; }
        public string mensagem { get; set; }
        public int codigousuario { get; set; }
        public int situacaoemissao { get; set; }
        public int situacaoexcluir { get; set; }
        public DateTime dtinc { get; set; }
    }
}
