namespace Repositorio.Entidades.FensaBex.FilaScripts
{
    /// <summary>Retorno da execução de um script da fila (filaexecucaoscriptRepositorio.ExecutarSQLCommand).</summary>
    public class retExecutaScript
    {
        public bool erro { get; set; }
        public string mensagem { get; set; }
    }
}
