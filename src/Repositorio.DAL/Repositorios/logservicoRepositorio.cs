/*
 * Repository for logservico that only inherits RepositorioBase; its constructors forward nothing,
 * a BancoContexto, or an Action<string> log to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class logservicoRepositorio : RepositorioBase<logservico>
    {
        public logservicoRepositorio() { }
        public logservicoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public logservicoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
