/*
 * Binds RepositorioBase to xmldistribuicaodfe with no extra members; constructors forward an
 * optional BancoContexto or log action to the base class.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class xmldistribuicaodfeRepositorio : RepositorioBase<xmldistribuicaodfe>
    {
        public xmldistribuicaodfeRepositorio() { }
        public xmldistribuicaodfeRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public xmldistribuicaodfeRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
