namespace Repositorio.Entidades.Funcoes
{
    /// <summary>Resultado do processamento do retorno de um web service.</summary>
    public class fnc_exportacaoarquivo_processar_retornows
    {
        public bool erro { get; set; }
        public string mensagem { get; set; }
        public string exceptioncontext { get; set; }
    }
}
