/*
 * Adds no members to RepositorioBase for relatorio_upload; the three constructors pass nothing, a
 * shared BancoContexto or a logging callback to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class relatorio_uploadRepositorio : RepositorioBase<relatorio_upload>
    {
        public relatorio_uploadRepositorio() { }
        public relatorio_uploadRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public relatorio_uploadRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
