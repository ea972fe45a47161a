/*
 * Repository for gerenciamentoservico that relies entirely on RepositorioBase for reads and queued
 * writes, with an owned, shared or logging context.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerenciamentoservicoRepositorio : RepositorioBase<gerenciamentoservico>
    {
        public gerenciamentoservicoRepositorio() { }
        public gerenciamentoservicoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerenciamentoservicoRepositorio(Action<string> pLog) : base(pLog) { }
    }
}
