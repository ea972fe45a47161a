/*
 * Repository for xmldownload rows using only inherited RepositorioBase access; constructors pass a
 * BancoContexto or logging callback through to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class xmldownloadRepositorio : RepositorioBase<xmldownload>
    {
        public xmldownloadRepositorio() { }
        public xmldownloadRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public xmldownloadRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
