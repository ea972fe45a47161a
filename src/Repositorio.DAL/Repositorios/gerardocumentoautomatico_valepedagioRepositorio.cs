/*
 * Repository for gerardocumentoautomatico_valepedagio rows; all operations come from
 * RepositorioBase, and its three constructors only pass a context, a log callback or nothing.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerardocumentoautomatico_valepedagioRepositorio : RepositorioBase<gerardocumentoautomatico_valepedagio>
    {
        public gerardocumentoautomatico_valepedagioRepositorio() { }
        public gerardocumentoautomatico_valepedagioRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerardocumentoautomatico_valepedagioRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
