/*
 * Function result holding the affected row count as a long, a retorno flag and mensagem.
 */
namespace Repositorio.Entidades.Funcoes
{
    public class fnc_delecaodinamica_registro
    {
        public long linhasafetadas { get; set; }
        public bool retorno { get; set; }
        public string mensagem { get; set; }
    }
}
