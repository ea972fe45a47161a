/*
 * Repository for xmlintegracaovblog built on RepositorioBase alone; each constructor hands its
 * optional BancoContexto or log callback to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class xmlintegracaovblogRepositorio : RepositorioBase<xmlintegracaovblog>
    {
        public xmlintegracaovblogRepositorio() { }
        public xmlintegracaovblogRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public xmlintegracaovblogRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
