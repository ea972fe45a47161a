/*
 * Repository for manifestacaodestinatario rows with one raw-SQL query run through the base's
 * Contexto. Its constructors let it share a BancoContexto or take a log callback.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class manifestacaodestinatarioRepositorio : RepositorioBase<manifestacaodestinatario>
    {
        public manifestacaodestinatarioRepositorio() { }
        public manifestacaodestinatarioRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public manifestacaodestinatarioRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Documentos manifestados desde a data cuja nota fiscal de entrada ainda não foi gerada.</summary>
        public IEnumerable<manifestacaodestinatario> BuscarDocumentoGerar(int pGrupo, int pEmpresa, DateTime pDataInicio)
        {
            // Values bind by position to @p0..@p2, so reordering the array changes the filter. The
            // dtinc >= @p2 test includes the start instant itself, and matching rows come back
            // ordered by sequencia.
            return Contexto.Consultar<manifestacaodestinatario>("SELECT * FROM public.manifestacaodestinatario WHERE grupo = @p0 AND empresa = @p1 AND dtinc >= @p2 " +
                "AND situacaonotafiscalentrada = 1 ORDER BY sequencia", new object[] { pGrupo, pEmpresa, pDataInicio });
        }
    }
}
