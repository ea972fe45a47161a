using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class conhecimentoRepositorio : RepositorioBase<conhecimento>
    {
        public conhecimentoRepositorio() { }
        public conhecimentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public conhecimentoRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>CT-e pendentes (fora de lote ou em lote ainda não autorizado) incluídos desde a data; tipo de inclusão na lista, quando informada.</summary>
        public List<conhecimento> BuscarCTePorTipoInclusao(List<int> pTipoInclusao, DateTime pDtInclusao)
        {
            return Contexto.Consultar<conhecimento>("SELECT * FROM public.conhecimento WHERE situacaocte IN (1, 2) AND dtinc >= @p0 " +
                "AND (@p1::integer[] IS NULL OR tipoinclusao = ANY(@p1)) ORDER BY grupo, empresa, filial", new object[] { pDtInclusao, pTipoInclusao?.ToArray() });
        }

        /// <summary>CT-e (não cancelado) que subcontrata o CT-e do contratante de chave informada.</summary>
        public conhecimento BuscarCTeSubContratacao(string pChaveAcessoCTeContratante)
        {
            return Get(x => x.chaveacessoctesubcontratacao == pChaveAcessoCTeContratante && x.dtcancelamento == null && !string.IsNullOrEmpty(x.chaveacessocte)).FirstOrDefault();
        }
    }
}
