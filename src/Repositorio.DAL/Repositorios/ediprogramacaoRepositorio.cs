/*
 * Repository for ediprogramacao that adds nothing to the inherited reads and queued writes, with
 * an owned, shared or logging context.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class ediprogramacaoRepositorio : RepositorioBase<ediprogramacao>
    {
        public ediprogramacaoRepositorio() { }
        public ediprogramacaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public ediprogramacaoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
