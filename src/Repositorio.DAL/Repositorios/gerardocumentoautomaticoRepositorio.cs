/*
 * Repository for gerardocumentoautomatico rows; all operations come from RepositorioBase, and its
 * constructors only forward a context or a log callback.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerardocumentoautomaticoRepositorio : RepositorioBase<gerardocumentoautomatico>
    {
        public gerardocumentoautomaticoRepositorio() { }
        public gerardocumentoautomaticoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerardocumentoautomaticoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
