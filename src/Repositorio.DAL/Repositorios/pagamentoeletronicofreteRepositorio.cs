/*
 * Repository for pagamentoeletronicofrete rows with one raw-SQL query that selects payments by
 * situation and inclusion type. The lists are passed as PostgreSQL integer arrays. Its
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
    public class pagamentoeletronicofreteRepositorio : RepositorioBase<pagamentoeletronicofrete>
    {
        public pagamentoeletronicofreteRepositorio() { }
        public pagamentoeletronicofreteRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public pagamentoeletronicofreteRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>PEF nas situações informadas incluídos desde a data; tipo de inclusão na lista, quando informada.</summary>
        public List<pagamentoeletronicofrete> BuscarPEFTipoInclusao(List<int> pTipoInclusao, List<int> pSituacao, DateTime pDtInclusao)
        {
            // A null pSituacao throws on ToArray. A null pTipoInclusao passes null for @p2 and
            // disables that filter, while an empty list matches no rows. Unlike the
            // service-invoice query, this one does not limit the number of attempts.
            return Contexto.Consultar<pagamentoeletronicofrete>("SELECT * FROM public.pagamentoeletronicofrete WHERE situacao = ANY(@p0) AND dtinc >= @p1 " +
                "AND (@p2::integer[] IS NULL OR tipoinclusao = ANY(@p2)) ORDER BY grupo, empresa, filial, sequencia", new object[] { pSituacao.ToArray(), pDtInclusao, pTipoInclusao?.ToArray() });
        }
    }
}
