/*
 * Repository for notafiscalsimples_item with no members of its own; its constructors forward
 * nothing, a BancoContexto, or an Action<string> log to RepositorioBase.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class notafiscalsimples_itemRepositorio : RepositorioBase<notafiscalsimples_item>
    {
        public notafiscalsimples_itemRepositorio() { }
        public notafiscalsimples_itemRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public notafiscalsimples_itemRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
