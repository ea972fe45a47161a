/*
 * Maps an MDF-e row identified by seven key columns, grupo through numero, in the Column Order
 * shown. Entity Framework key lookups must pass the values in that order. The row also stores the
 * lot number, the loading and unloading country and state, status and cancellation dates, the
 * automatic-closure state and the access key.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>MDF-e (situacaomdfe 1 pendente, 2 em lote, 3 autorizado, 5 encerrado; encerrarautomaticamente 1 aguardando encerramento, 2 encerrado, 3 erro, 4 não solicitado).</summary>
    [Table("manifestoeletronico", Schema = "public")]
    public class manifestoeletronico
    {
        [Key, Column(Order = 0)]
        public int grupo { get; set; }
        [Key, Column(Order = 1)]
        public int empresa { get; set; }
        [Key, Column(Order = 2)]
        public int filial { get; set; }
        [Key, Column(Order = 3)]
        public int unidade { get; set; }
        [Key, Column(Order = 4)]
        public int diferenciadornumero { get; set; }
        [Key, Column(Order = 5)]
        public int serie { get; set; }
        [Key, Column(Order = 6)]
        public int numero { get; set; }
        public int tipodocumento { get; set; }
        public int? tipodocumentoorigem { get; set; }
        public long? numerolotemdfe { get; set; }
        public string veiculo { get; set; }
        public int? tipoemitentemdfe { get; set; }
        public int? paiscarregamento { get; set; }
        public string ufcarregamento { get; set; }
        public int? paisdescarregamento { get; set; }
        public string ufdescarregamento { get; set; }
        public int? situacaomdfe { get; set; }
        public DateTime? dtcancelamento { get; set; }
        public DateTime? dtencerramento { get; set; }
        public DateTime? dtinc { get; set; }
        public int? tipoinclusao { get; set; }
        public int encerrarautomaticamente { get; set; }
        public string chaveacessomdfe { get; set; }
        public string ufemissor { get; set; }
        public int? usuario { get; set; }
        /// <summary>
        /// Computed: Entity Framework leaves codigousuario out of inserts and updates and reloads
        /// it from the database after saving. Setting it in code does not change the stored row.
        /// The writable user column is the nullable usuario.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.Computed)]
        public int codigousuario { get; set; }
    }
}
