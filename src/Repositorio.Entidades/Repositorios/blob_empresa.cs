/*
 * Maps public.blob_empresa, which stores one binary file for each grupo and codigo pair.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Logotipo da empresa (vai no e-mail).</summary>
    [Table("blob_empresa", Schema = "public")]
    public class blob_empresa
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int codigo { get; set; }
        /// <summary>
        /// Raw image bytes; the key pair identifies the company.
        /// </summary>
        public byte[] arquivo { get; set; }
    }
}
