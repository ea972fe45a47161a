/*
 * Repository for grupo rows; its three constructors only forward a context or a log callback to
 * RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class grupoRepositorio : RepositorioBase<grupo>
    {
        public grupoRepositorio() { }
        public grupoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public grupoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
