namespace Repositorio.Util
{
    /// <summary>Tipos de documento do sistema (campo tipodocumento).</summary>
    public enum enuTipoDocumento
    {
        Manifesto = 23
    }
}
