/*
 * Repository for valepedagio built on RepositorioBase; each constructor forwards its BancoContexto
 * or log callback to the base constructor.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class valepedagioRepositorio : RepositorioBase<valepedagio>
    {
        public valepedagioRepositorio() { }
        public valepedagioRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public valepedagioRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
