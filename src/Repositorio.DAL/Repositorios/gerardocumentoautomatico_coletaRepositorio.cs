/*
 * Repository for gerardocumentoautomatico_coleta rows with no methods of its own; passing a
 * BancoContexto lets it share a context with other repositories.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerardocumentoautomatico_coletaRepositorio : RepositorioBase<gerardocumentoautomatico_coleta>
    {
        public gerardocumentoautomatico_coletaRepositorio() { }
        public gerardocumentoautomatico_coletaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerardocumentoautomatico_coletaRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
