/*
 * Lookup result row: erro, mensagem and exceptioncontext report failure, while the emitter code
 * and the nullable grupo, empresa, serie, numero and emission date identify the document found.
 */
using System;

namespace Repositorio.Entidades.Funcoes
{
    public class fnc_dratevioi_notafiscalentrada_buscarxml
    {
        public bool erro { get; set; }
        public string mensagem { get; set; }
        public string exceptioncontext { get; set; }
        public string cnpjcpfcodigo { get; set; }
        public int? grupo { get; set; }
        public int? empresa { get; set; }
        public int? serie { get; set; }
        public long? numero { get; set; }
        public DateTime? dtemissao { get; set; }
    }
}
