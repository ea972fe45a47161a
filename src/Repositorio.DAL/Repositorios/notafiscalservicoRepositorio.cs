/*
 * Repository for notafiscalservico rows with one raw-SQL query that selects service invoices to
 * send. The situation and inclusion-type lists are passed as PostgreSQL integer arrays. Its
 * constructors let it share a BancoContexto or take a log callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class notafiscalservicoRepositorio : RepositorioBase<notafiscalservico>
    {
        public notafiscalservicoRepositorio() { }
        public notafiscalservicoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public notafiscalservicoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>NFS-e nas situações informadas, com menos de 3 tentativas, incluídas desde a data; tipo de inclusão na lista, quando informada.</summary>
        public List<notafiscalservico> BuscarNFSeTipoInclusao(List<int> pTipoInclusao, List<int> pSituacao, DateTime pDtInclusao)
        {
            // pSituacao is converted to an array unconditionally, so a null list throws. A null
            // pTipoInclusao passes null for @p2, so @p2 IS NULL drops the type filter. An empty
            // list matches nothing, because ANY over an empty array is false. A row with
            // qtdtentativatransmissao 2 qualifies, a row with 3 does not, and a null count is
            // excluded.
            return Contexto.Consultar<notafiscalservico>("SELECT * FROM public.notafiscalservico WHERE situacaonfse = ANY(@p0) AND qtdtentativatransmissao < 3 AND dtinc >= @p1 " +
                "AND (@p2::integer[] IS NULL OR tipoinclusao = ANY(@p2)) ORDER BY grupo, empresa, filial, unidade, numero", new object[] { pSituacao.ToArray(), pDtInclusao, pTipoInclusao?.ToArray() });
        }
    }
}
