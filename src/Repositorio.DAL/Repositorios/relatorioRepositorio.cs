/*
 * Repository for relatorio entities built on RepositorioBase; each constructor passes its
 * argument, a BancoContexto or a log action, straight to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class relatorioRepositorio : RepositorioBase<relatorio>
    {
        public relatorioRepositorio() { }
        public relatorioRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public relatorioRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
