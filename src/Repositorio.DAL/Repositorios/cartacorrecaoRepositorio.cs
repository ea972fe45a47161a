/*
 * Typed repository for cartacorrecao entities. It declares only the three constructors, each
 * forwarding its argument to RepositorioBase, which supplies all other behaviour.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class cartacorrecaoRepositorio : RepositorioBase<cartacorrecao>
    {
        public cartacorrecaoRepositorio() { }
        public cartacorrecaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public cartacorrecaoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
