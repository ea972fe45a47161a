namespace Repositorio.Util
{
    /// <summary>Situação do registro de geração automática (gerardocumentoautomatico_*.situacao).</summary>
    public enum SituacaoGerardocumentoautomatico
    {
        Concluido = 2,
        TentativaExcedida = 4
    }
}
