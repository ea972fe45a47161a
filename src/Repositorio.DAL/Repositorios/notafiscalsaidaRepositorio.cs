using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class notafiscalsaidaRepositorio : RepositorioBase<notafiscalsaida>
    {
        public notafiscalsaidaRepositorio() { }
        public notafiscalsaidaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public notafiscalsaidaRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>NF-e pendentes (fora de lote ou em lote ainda não autorizada) incluídas desde a data; tipo de inclusão na lista, quando informada.</summary>
        public List<notafiscalsaida> BuscarNFePorTipoInclusao(List<int> pTipoInclusao, DateTime pDtInclusao)
        {
            return Contexto.Consultar<notafiscalsaida>("SELECT * FROM public.notafiscalsaida WHERE situacaonfe IN (1, 2) AND dtinc >= @p0 " +
                "AND (@p1::integer[] IS NULL OR tipoinclusao = ANY(@p1)) ORDER BY grupo, empresa, filial", new object[] { pDtInclusao, pTipoInclusao?.ToArray() });
        }
    }
}
