/*
 * Repository for pre_notafiscalsimples_item that only inherits RepositorioBase; each constructor
 * hands nothing, a BancoContexto, or an Action<string> log to the matching base constructor.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class pre_notafiscalsimples_itemRepositorio : RepositorioBase<pre_notafiscalsimples_item>
    {
        public pre_notafiscalsimples_itemRepositorio() { }
        public pre_notafiscalsimples_itemRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public pre_notafiscalsimples_itemRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
