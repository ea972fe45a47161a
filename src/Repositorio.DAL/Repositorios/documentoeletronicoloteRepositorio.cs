/*
 * Finds electronic-document lots ready for another transmission attempt, filtered by branch,
 * situation, start date and the inclusion types of the documents inside each lot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class documentoeletronicoloteRepositorio : RepositorioBase<documentoeletronicolote>
    {
        public documentoeletronicoloteRepositorio() { }
        public documentoeletronicoloteRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public documentoeletronicoloteRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Lotes da filial na situação, com menos de 3 tentativas, incluídos desde a data, com documento de tipo de inclusão da lista.</summary>
        public IEnumerable<documentoeletronicolote> BuscarLoteTipoInclusao(int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, List<int> pTipoInclusao, int pSituacao, DateTime pDtInclusao)
        {
            // A lot qualifies only while qtdtentativatransmissao is below 3, so a lot with 3
            // attempts drops out. At least one of its documents must also have a listed
            // tipoinclusao, matched on grupo, empresa, uf, tipodocumento and numerolote. A null
            // list becomes an empty array, which ANY never matches, so no lots return.
            return Contexto.Consultar<documentoeletronicolote>("SELECT l.* FROM public.documentoeletronicolote l WHERE l.tipodocumento = @p0 AND l.grupo = @p1 " +
                "AND l.empresa = @p2 AND l.filial = @p3 AND l.situacao = @p4 AND l.dtinc >= @p5 AND l.qtdtentativatransmissao < 3 AND EXISTS (SELECT 1 " +
                "FROM public.documentoeletronicolote_documento d WHERE d.grupo = l.grupo AND d.empresa = l.empresa AND d.uf = l.uf AND d.tipodocumento = l.tipodocumento " +
                "AND d.numerolote = l.numerolote AND d.tipoinclusao = ANY(@p6)) ORDER BY l.filial, l.unidade",
                new object[] { pTipoDocumento, pGrupo, pEmpresa, pFilial, pSituacao, pDtInclusao, (pTipoInclusao ?? new List<int>()).ToArray() });
        }
    }
}
