namespace Repositorio.Util
{
    /// <summary>Tipos de documento do sistema (campo tipodocumento).</summary>
    public enum enuTipoDocumento
    {
        Cte = 6,
        CTe = Cte,
        NFSAutonomo = 12,
        NFE = 12,
        MDFe = 142,
        Manifesto = 23
    }
}
