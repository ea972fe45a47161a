/*
 * Result of processing a transport: erro with mensagem, and the nullable grupo, empresa,
 * diferenciador and number of the transporte involved.
 */
namespace Repositorio.Entidades.Funcoes
{
    public class fnc_gerardocumentoautomatico_processar_transporte
    {
        public bool erro { get; set; }
        public string mensagem { get; set; }
        public int? grupo { get; set; }
        public int? empresa { get; set; }
        public int? diferenciadortransporte { get; set; }
        public long? numerotransporte { get; set; }
    }
}
