/*
 * Repository for filacancelamento rows; everything it does is inherited from RepositorioBase,
 * built from a context, a log callback or nothing.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class filacancelamentoRepositorio : RepositorioBase<filacancelamento>
    {
        public filacancelamentoRepositorio() { }
        public filacancelamentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public filacancelamentoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
