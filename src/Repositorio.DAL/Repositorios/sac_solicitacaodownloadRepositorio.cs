/*
 * Gives sac_solicitacaodownload a RepositorioBase repository with no extra behaviour; the
 * constructors forward an optional BancoContexto or log action to the base class.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class sac_solicitacaodownloadRepositorio : RepositorioBase<sac_solicitacaodownload>
    {
        public sac_solicitacaodownloadRepositorio() { }
        public sac_solicitacaodownloadRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public sac_solicitacaodownloadRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
