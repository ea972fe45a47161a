/*
 * Cancellation result: erro flags failure and mensagem explains it.
 */
namespace Repositorio.Entidades.Funcoes
{
    public class fnc_cancelar_documento_importadoxml
    {
        public bool erro { get; set; }
        public string mensagem { get; set; }
    }
}
