/*
 * Maps public.cadastro, a registry entry keyed by a CNPJ, CPF or code string, with its name and
 * integration codes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("cadastro", Schema = "public")]
    public class cadastro
    {
        [Key, Column(Order = 0)]
        public string cnpjcpfcodigo { get; set; }
        public string razaosocial { get; set; }
        /// <summary>
        /// Two separate external identifiers kept beside the key.
        /// </summary>
        public string codigointegracao { get; set; }
        public string codigosistemaexterno { get; set; }
    }
}
