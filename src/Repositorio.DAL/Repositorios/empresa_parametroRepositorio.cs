/*
 * Repository for empresa_parametro that uses only RepositorioBase's reflection-driven reads and
 * queued writes, with an owned, shared or logging context.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class empresa_parametroRepositorio : RepositorioBase<empresa_parametro>
    {
        public empresa_parametroRepositorio() { }
        public empresa_parametroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public empresa_parametroRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
