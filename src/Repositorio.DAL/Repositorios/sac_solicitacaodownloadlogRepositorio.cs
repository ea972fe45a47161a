/*
 * Binds RepositorioBase to sac_solicitacaodownloadlog without adding members; each constructor
 * hands its BancoContexto or log callback to the base unchanged.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class sac_solicitacaodownloadlogRepositorio : RepositorioBase<sac_solicitacaodownloadlog>
    {
        public sac_solicitacaodownloadlogRepositorio() { }
        public sac_solicitacaodownloadlogRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public sac_solicitacaodownloadlogRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
