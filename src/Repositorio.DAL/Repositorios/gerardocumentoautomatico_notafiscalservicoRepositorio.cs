/*
 * Finds the service invoices produced by one automatic-generation sequence that are not yet
 * authorized, by joining generation records to notafiscalservico on the shared key.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class gerardocumentoautomatico_notafiscalservicoRepositorio : RepositorioBase<gerardocumentoautomatico_notafiscalservico>
    {
        public gerardocumentoautomatico_notafiscalservicoRepositorio() { }
        public gerardocumentoautomatico_notafiscalservicoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public gerardocumentoautomatico_notafiscalservicoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Notas fiscais de serviço geradas pela sequência automática que ainda não estão autorizadas (situacaonfse 3 = autorizada).</summary>
        public IEnumerable<gerardocumentoautomatico_notafiscalservico> NotaFiscalServicoNaoAutorizado(long pSequencia)
        {
            // Unlike the conhecimento query, there is no coalesce and no cancellation filter. A
            // null situacaonfse makes <> 3 unknown, so that invoice is left out, while a cancelled
            // one still appears when its status is not 3.
            return Contexto.Consultar<gerardocumentoautomatico_notafiscalservico>("SELECT g.* FROM public.gerardocumentoautomatico_notafiscalservico g JOIN public.notafiscalservico n " +
                "USING (grupo, empresa, filial, unidade, diferenciadornumero, serie, numero) WHERE g.sequencia = @p0 AND n.situacaonfse <> 3",
                new object[] { pSequencia });
        }
    }
}
