/*
 * Typed repository for coleta entities. It adds no methods, so all queries come from
 * RepositorioBase, and each constructor forwards its argument to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class coletaRepositorio : RepositorioBase<coleta>
    {
        public coletaRepositorio() { }
        public coletaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public coletaRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
