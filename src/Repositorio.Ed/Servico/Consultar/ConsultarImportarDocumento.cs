using Helper;
using Repositorio.DAL;
using Repositorio.Entidades;
using Repositorio.Entidades.Altera;
using Repositorio.Entidades.BrabeVio.COMMON;
using Repositorio.Entidades.BrabeVio.EVENTOS;
using Repositorio.Entidades.BrabeVio.LOG;
using Repositorio.Entidades.BrabeVio.ZENRIVIK;
using Repositorio.Entidades.eEmpresa;
using Repositorio.Entidades.Repositorios;
using Repositorio.Entidades.Repositorios.Consultas;
using Repositorio.Entidades.Repositorios.Consultas.Ret;
using Repositorio.Entidades.Repositorios.Consultas.Ret.Status;
using Repositorio.Entidades.Scripts;
using Repositorio.Util;
using Repositorio.Util.Enun;
using Repositorio.Util.Nota;
using Repositorio.Util.Nota.NFSe;
using System.Net.Http;
using System.Web.Services;
using static Helper.Attr;
using filialparametrosintegracao = Repositorio.Entidades.Repositorios.filialparametrosintegracao;
using gridcolunas = Repositorio.Entidades.Repositorios.gridcolunas;
using tabelableft = Repositorio.DAL.tabelableft;
using tabelainner = Repositorio.DAL.tabelainner;
using VBLOGDB = Repositorio.DAL.VBLOGDB;
using static Repositorio.Util.Extensoes;

namespace Repositorio.Services.BrabeVio {
    public partial class ConsultarImportarDocumento
    {

        #region Propriedade

        public enum enuTipoMetodo
        {
            POST = 0,
            GET = 1,
        }
        #endregion Propriedade


    }

}
