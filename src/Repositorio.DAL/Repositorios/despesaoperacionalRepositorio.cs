/*
 * Typed repository for despesaoperacional entities. It adds one raw SQL query that joins each
 * despesa to its rows in filadespesaoperacional.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class despesaoperacionalRepositorio : RepositorioBase<despesaoperacional>
    {
        public despesaoperacionalRepositorio() { }
        public despesaoperacionalRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public despesaoperacionalRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Despesas operacionais com registro pendente na fila de emissão desde a data.</summary>
        public IEnumerable<despesaoperacional> BuscarFilaDespesaOperacional(DateTime pDataLimite)
        {
            // Because of the join, a despesa with two matching queue rows comes back twice. For
            // example, two pending rows dated after the limit yield the same despesa twice.
            // Ordering by d.id keeps those duplicates next to each other, and the date limit is
            // inclusive.
            return Contexto.Consultar<despesaoperacional>("SELECT d.* FROM public.despesaoperacional d JOIN public.filadespesaoperacional f ON f.iddespesaoperacional = d.id " +
                "WHERE f.situacao = 1 AND f.dtinc >= @p0 ORDER BY d.id", new object[] { pDataLimite });
        }
    }
}
