/*
 * Typed repository for armazenamentosincronizacao entities. It adds no methods, so all queries and
 * writes are inherited from RepositorioBase, and each constructor passes its argument to the base.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class armazenamentosincronizacaoRepositorio : RepositorioBase<armazenamentosincronizacao>
    {
        public armazenamentosincronizacaoRepositorio() { }
        public armazenamentosincronizacaoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public armazenamentosincronizacaoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
