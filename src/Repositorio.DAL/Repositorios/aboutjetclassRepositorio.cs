/*
 * Typed repository for aboutjetclass entities. It adds no members, so all behaviour comes from
 * RepositorioBase, and each constructor forwards its argument.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class aboutjetclassRepositorio : RepositorioBase<aboutjetclass>
    {
        public aboutjetclassRepositorio() { }
        public aboutjetclassRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public aboutjetclassRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
