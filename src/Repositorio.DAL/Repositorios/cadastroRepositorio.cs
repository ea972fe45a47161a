/*
 * Typed repository for cadastro entities. It adds no methods, so all queries come from
 * RepositorioBase, and each constructor forwards its argument to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class cadastroRepositorio : RepositorioBase<cadastro>
    {
        public cadastroRepositorio() { }
        public cadastroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public cadastroRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
