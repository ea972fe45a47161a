/*
 * Typed repository for averbacaoseguro entities. It adds no methods, so all behaviour comes from
 * RepositorioBase, and each of the three constructors forwards its argument.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class averbacaoseguroRepositorio : RepositorioBase<averbacaoseguro>
    {
        public averbacaoseguroRepositorio() { }
        public averbacaoseguroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public averbacaoseguroRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
