using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Filial cujos documentos emitidos fora do sistema geram o documento (CT-e, nota fiscal de saída) na unidade e usuário informados.</summary>
    [Table("integracaoxmlemitidoterceiro_documento", Schema = "public")]
    public class integracaoxmlemitidoterceiro_documento
    {
        [Key, Column(Order = 0)]
        public int id { get; set; }
        public int tipodocumento { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int unidade { get; set; }
        public int usuarioemissor { get; set; }
    }
}
