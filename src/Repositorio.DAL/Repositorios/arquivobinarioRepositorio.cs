/*
 * Typed repository for arquivobinario entities. It declares only the three constructors, each
 * forwarding its argument to RepositorioBase, which supplies all other behaviour.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class arquivobinarioRepositorio : RepositorioBase<arquivobinario>
    {
        public arquivobinarioRepositorio() { }
        public arquivobinarioRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public arquivobinarioRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
