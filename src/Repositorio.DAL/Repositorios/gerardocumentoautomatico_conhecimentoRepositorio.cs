/*
 * Finds the conhecimento records produced by one automatic-generation sequence that still await
 * authorization, by joining the generation records to conhecimento.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerardocumentoautomatico_conhecimentoRepositorio : RepositorioBase<gerardocumentoautomatico_conhecimento>
    {
        public gerardocumentoautomatico_conhecimentoRepositorio() { }
        public gerardocumentoautomatico_conhecimentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerardocumentoautomatico_conhecimentoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Conhecimentos gerados pela sequência automática que ainda não estão autorizados (situacaocte 3 = autorizado).</summary>
        public IEnumerable<gerardocumentoautomatico_conhecimento> ConhecimentoNaoAutorizado(long pSequencia)
        {
            // The inner join on the seven key columns drops generated rows that have no matching
            // conhecimento. Cancelled ones are excluded, and coalesce turns a null situacaocte
            // into 0, so a document with no status yet counts as not authorized.
            return Contexto.Consultar<gerardocumentoautomatico_conhecimento>("SELECT g.* FROM public.gerardocumentoautomatico_conhecimento g JOIN public.conhecimento c " +
                "USING (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero) WHERE g.sequencia = @p0 AND c.dtcancelamento IS NULL AND coalesce(c.situacaocte, 0) <> 3",
                new object[] { pSequencia });
        }
    }
}
