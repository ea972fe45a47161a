/*
 * Typed repository for afretamento entities. It declares only the three constructors, each passing
 * its argument to RepositorioBase, which supplies all other behaviour.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class afretamentoRepositorio : RepositorioBase<afretamento>
    {
        public afretamentoRepositorio() { }
        public afretamentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public afretamentoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
