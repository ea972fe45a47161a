/*
 * Repository for empresa_configuracao rows; its three constructors pass a shared context, a log
 * callback or nothing to RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class empresa_configuracaoRepositorio : RepositorioBase<empresa_configuracao>
    {
        public empresa_configuracaoRepositorio() { }
        public empresa_configuracaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public empresa_configuracaoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
