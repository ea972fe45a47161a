namespace Repositorio.Services.GerarDocumentoAutomatico
{
    public partial class GerarDocumentoAutomatico
    {
    }
}
