/*
 * Repository for sac_solicitacaodownloaddocumento rows, inheriting all data access from
 * RepositorioBase; its constructors accept nothing, an existing BancoContexto to share, or an
 * Action<string> log, and pass that to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class sac_solicitacaodownloaddocumentoRepositorio : RepositorioBase<sac_solicitacaodownloaddocumento>
    {
        public sac_solicitacaodownloaddocumentoRepositorio() { }
        public sac_solicitacaodownloaddocumentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public sac_solicitacaodownloaddocumentoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
