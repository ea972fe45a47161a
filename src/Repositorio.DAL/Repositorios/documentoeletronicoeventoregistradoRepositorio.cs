/*
 * Reads pending registered events of electronic documents for automatic processing with one SQL
 * query on the shared context; the group, company and inclusion-type filters each switch off on
 * zero or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class documentoeletronicoeventoregistradoRepositorio : RepositorioBase<documentoeletronicoeventoregistrado>
    {
        public documentoeletronicoeventoregistradoRepositorio() { }
        public documentoeletronicoeventoregistradoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public documentoeletronicoeventoregistradoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Eventos pendentes de envio do evento e tipo informados (grupo/empresa 0 = todos), incluídos desde a data; tipo de inclusão na lista, quando informada.</summary>
        public IEnumerable<documentoeletronicoeventoregistrado> BuscarEventoAutomatico(int pEvento, int pGrupo, int pEmpresa, int pTipoEvento, List<int> pTipoInclusao, DateTime pDtInicio)
        {
            // Values bind to @p0..@p5 in array order, so pTipoEvento goes second to meet
            // tipoevento = @p1. A null pTipoInclusao sends a null array and IS NULL drops that
            // filter. An empty list sends an empty array that ANY never matches, so nothing
            // returns. Example: pGrupo 0 makes @p2 = 0 true for every row.
            return Contexto.Consultar<documentoeletronicoeventoregistrado>("SELECT * FROM public.documentoeletronicoeventoregistrado WHERE situacaoevento = 1 " +
                "AND evento = @p0 AND tipoevento = @p1 AND (@p2 = 0 OR grupodocumento = @p2) AND (@p3 = 0 OR empresadocumento = @p3) AND dtinc >= @p4 " +
                "AND (@p5::integer[] IS NULL OR tipoinclusao = ANY(@p5)) ORDER BY sequencia", new object[] { pEvento, pTipoEvento, pGrupo, pEmpresa, pDtInicio, pTipoInclusao?.ToArray() });
        }
    }
}
