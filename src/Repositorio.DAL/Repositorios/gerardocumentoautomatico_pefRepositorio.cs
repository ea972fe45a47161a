/*
 * Repository for gerardocumentoautomatico_pef rows with no queries of its own; its constructors
 * forward a context or a log callback to RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerardocumentoautomatico_pefRepositorio : RepositorioBase<gerardocumentoautomatico_pef>
    {
        public gerardocumentoautomatico_pefRepositorio() { }
        public gerardocumentoautomatico_pefRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerardocumentoautomatico_pefRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
