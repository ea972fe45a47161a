/*
 * Repository for filial_configuracao rows; its three constructors pass a shared context, a log
 * callback or nothing to RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class filial_configuracaoRepositorio : RepositorioBase<filial_configuracao>
    {
        public filial_configuracaoRepositorio() { }
        public filial_configuracaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public filial_configuracaoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
