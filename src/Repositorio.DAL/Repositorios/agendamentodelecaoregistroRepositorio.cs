/*
 * Typed repository for agendamentodelecaoregistro entities. It adds no methods, so all queries and
 * writes are inherited from RepositorioBase, and each constructor forwards its argument to the
 * base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class agendamentodelecaoregistroRepositorio : RepositorioBase<agendamentodelecaoregistro>
    {
        public agendamentodelecaoregistroRepositorio() { }
        public agendamentodelecaoregistroRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public agendamentodelecaoregistroRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
