/*
 * Function result: erro marks failure and mensagem carries the accompanying text.
 */
namespace Repositorio.Entidades.Funcoes
{
    public class fnc_contaapagar_pef_compor
    {
        public bool erro { get; set; }
        public string mensagem { get; set; }
    }
}
