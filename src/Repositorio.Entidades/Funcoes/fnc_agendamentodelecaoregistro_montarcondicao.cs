/*
 * Result row of a condition-building function: a retorno flag, mensagem text and the resulting
 * condicao string.
 */
namespace Repositorio.Entidades.Funcoes
{
    public class fnc_agendamentodelecaoregistro_montarcondicao
    {
        public bool retorno { get; set; }
        public string mensagem { get; set; }
        public string condicao { get; set; }
    }
}
