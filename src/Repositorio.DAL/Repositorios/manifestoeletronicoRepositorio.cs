using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class manifestoeletronicoRepositorio : RepositorioBase<manifestoeletronico>
    {
        public manifestoeletronicoRepositorio() { }
        public manifestoeletronicoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public manifestoeletronicoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>MDF-e pendentes (fora de lote ou em lote ainda não autorizado) incluídos desde a data; tipo de inclusão na lista, quando informada.</summary>
        public List<manifestoeletronico> BuscarMDFePorTipoInclusao(List<int> pTipoInclusao, DateTime pDtInclusao)
        {
            return Contexto.Consultar<manifestoeletronico>("SELECT * FROM public.manifestoeletronico WHERE tipodocumento = 142 AND situacaomdfe IN (1, 2) AND dtinc >= @p0 " +
                "AND (@p1::integer[] IS NULL OR tipoinclusao = ANY(@p1)) ORDER BY grupo, empresa, filial", new object[] { pDtInclusao, pTipoInclusao?.ToArray() });
        }
    }
}
