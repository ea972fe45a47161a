/*
 * Lists the documents of electronic lots flagged for synchronisation with the sefaz, for one
 * branch and a set of inclusion types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class documentoeletronicolote_documentoRepositorio : RepositorioBase<documentoeletronicolote_documento>
    {
        public documentoeletronicolote_documentoRepositorio() { }
        public documentoeletronicolote_documentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public documentoeletronicolote_documentoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Documentos gerados da filial marcados para sincronizar com a sefaz, incluídos desde a data, de tipo de inclusão da lista.</summary>
        public IEnumerable<documentoeletronicolote_documento> BuscarLoteDocumentoTipoInclusaoSincronizar(int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, List<int> pTipoInclusao, DateTime pDtInclusao)
        {
            // situacao 1 and sincronizarsefaz 1 are fixed, and the branch is matched on
            // filialdocumento. A null pTipoInclusao becomes an empty array, so ANY matches nothing
            // and the result is empty. The list binds to @p4 and the date to @p5, in array order.
            return Contexto.Consultar<documentoeletronicolote_documento>("SELECT * FROM public.documentoeletronicolote_documento WHERE situacao = 1 AND sincronizarsefaz = 1 " +
                "AND tipodocumento = @p0 AND grupo = @p1 AND empresa = @p2 AND filialdocumento = @p3 AND tipoinclusao = ANY(@p4) AND dtinc >= @p5 " +
                "ORDER BY filialdocumento, unidadedocumento", new object[] { pTipoDocumento, pGrupo, pEmpresa, pFilial, (pTipoInclusao ?? new List<int>()).ToArray(), pDtInclusao });
        }
    }
}
