/*
 * Repository for filaxmldistribuicao rows; it has no methods of its own, and its constructors
 * forward a context or log callback to RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class filaxmldistribuicaoRepositorio : RepositorioBase<filaxmldistribuicao>
    {
        public filaxmldistribuicaoRepositorio() { }
        public filaxmldistribuicaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public filaxmldistribuicaoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
