/*
 * Result of processing a shipment schedule: erro and mensagem, plus the nullable grupo, empresa,
 * diferenciador and number identifying the programacaoembarque handled.
 */
namespace Repositorio.Entidades.Funcoes
{
    public class fnc_gerardocumentoautomatico_processar_programacaoembarque
    {
        public bool erro { get; set; }
        public string mensagem { get; set; }
        public int? grupo { get; set; }
        public int? empresa { get; set; }
        public int? diferenciadorprogramacaoembarque { get; set; }
        public long? numeroprogramacaoembarque { get; set; }
    }
}
