/*
 * Gives xmlemissaonotafiscalentrada a RepositorioBase repository with no added behaviour; the
 * three constructors forward nothing, a shared BancoContexto or an Action<string> log.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class xmlemissaonotafiscalentradaRepositorio : RepositorioBase<xmlemissaonotafiscalentrada>
    {
        public xmlemissaonotafiscalentradaRepositorio() { }
        public xmlemissaonotafiscalentradaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public xmlemissaonotafiscalentradaRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
