/*
 * Maps per-company configuration keyed by grupo and empresa, covering the duplicate check, return
 * e-mail, web service key, certificate serial and DF-e import setting.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    [Table("empresa_configuracao", Schema = "public")]
    public class empresa_configuracao
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        public int checarduplicidadenotafiscalentrada { get; set; }
        public string emailretornodocumentoeletronico { get; set; }
        public string chaveacessowebservicedocumentoeletronico { get; set; }
        /// <summary>
        /// Int deadline for CT-e that are awaiting access key processing.
        /// </summary>
        public int prazocteaguardandoprocessarchaveacesso { get; set; }
        /// <summary>2 = não importa os XML da sefaz (distribuição DF-e).</summary>
        public int importacaoxmlsefaz { get; set; }
        /// <summary>
        /// Serial number of the digital certificate, held as text.
        /// </summary>
        public string numeroserialcertificadodigital { get; set; }
    }
}
