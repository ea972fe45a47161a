/*
 * Adds to the partial class a nested enum naming two request methods.
 */
namespace Repositorio.Services.BrabeVio {
    public partial class ConsultarImportarDocumento
    {

        #region Propriedade

        public enum enuTipoMetodo
        {
            /// <summary>
            /// POST is zero, so an unassigned field of this enum reads as POST.
            /// </summary>
            POST = 0,
            GET = 1,
        }
        #endregion Propriedade


    }

}
