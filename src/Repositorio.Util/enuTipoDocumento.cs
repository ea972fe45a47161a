namespace Repositorio.Util
{
    /// <summary>Tipos de documento do sistema (campo tipodocumento).</summary>
    public enum enuTipoDocumento
    {
        Cte = 6,
        NFE = 12,
        MDFe = 142
    }
}
