namespace Repositorio.Entidades.Funcoes
{
    /// <summary>Situação de um registro da geração automática de documentos (monitor de faturamento).</summary>
    public class fnc_fila_monitoramento
    {
        public int gerarconhecimento { get; set; }
    }
}
