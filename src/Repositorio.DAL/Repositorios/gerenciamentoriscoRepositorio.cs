/*
 * Repository for gerenciamentorisco rows with no methods of its own, built from a shared context,
 * a log callback or nothing.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerenciamentoriscoRepositorio : RepositorioBase<gerenciamentorisco>
    {
        public gerenciamentoriscoRepositorio() { }
        public gerenciamentoriscoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerenciamentoriscoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
