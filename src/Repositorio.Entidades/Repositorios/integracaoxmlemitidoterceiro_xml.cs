/*
 * Maps a per-filial configuration row for downloading third-party XML. It is keyed by id alone,
 * even though it carries grupo, empresa and filial.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Repositorio.Entidades.Repositorios
{
    /// <summary>Integração de download de XML emitido por terceiro (tipointegracao 1 MultiCTe CT-e, 2 Unidocs, 3 MultiCTe MDF-e).</summary>
    [Table("integracaoxmlemitidoterceiro_xml", Schema = "public")]
    public class integracaoxmlemitidoterceiro_xml
    {
        [Key, Column(Order = 0)]
        public int id { get; set; }
        public int grupo { get; set; }
        public int empresa { get; set; }
        public int filial { get; set; }
        public int tipointegracao { get; set; }
        public int ativo { get; set; }
        /// <summary>
        /// Both a production URL and a homologation URL are stored. Nothing in this class decides
        /// which one applies.
        /// </summary>
        public int ambienteemissao { get; set; }
        public string urlwebserviceproducao { get; set; }
        public string urlwebservicehomologacao { get; set; }
        public string senha { get; set; }
        /// <summary>
        /// An int flag paired with the nullable dtdataespecifica. The class does not require a date
        /// to be present when the flag is set.
        /// </summary>
        public int consultardataespecifica { get; set; }
        public DateTime? dtdataespecifica { get; set; }
        public string idsessao { get; set; }
        public int somentedocumentonaoconsultadohbsis { get; set; }
    }
}
