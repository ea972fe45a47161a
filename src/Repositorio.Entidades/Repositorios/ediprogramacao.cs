/*
 * Maps public.ediprogramacao, a scheduled EDI import setting with its source, FTP login, file
 * mask, destination and backup folders, and the company, branch and user it imports for.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("ediprogramacao", Schema = "public")]
    public class ediprogramacao
    {
        [Key, Column(Order = 0)]
        public int sequencia { get; set; }
        /// <summary>
        /// Active flag kept as an int.
        /// </summary>
        public int ativoinativo { get; set; }
        public int tipoimportacao { get; set; }
        public int origemimportacao { get; set; }
        public int codigoedi { get; set; }
        public string diretorioorigemimportacao { get; set; }
        public string usuarioftpimportacao { get; set; }
        public string senhaftpimportacao { get; set; }
        /// <summary>
        /// Non-nullable int, so a new instance defaults to port 0 until it is set.
        /// </summary>
        public int portaftpimportacao { get; set; }
        public string caminhopastaftp { get; set; }
        /// <summary>
        /// Mask used to select the files to import.
        /// </summary>
        public string mascaraarquivo { get; set; }
        public string diretoriodestino { get; set; }
        public string diretoriobackup { get; set; }
        public string cnpjcpfcodigo { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        public int usuarioimportacao { get; set; }
    }
}
