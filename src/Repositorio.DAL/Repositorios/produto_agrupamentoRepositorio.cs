/*
 * Repository for produto_agrupamento rows with one raw-SQL query that maps a product's grouping
 * data into produto_agrupamento_dados. Its constructors let it share a BancoContexto or take a log
 * callback.
 */
using System;
using System.Linq;
using Repositorio.Entidades.Funcoes;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class produto_agrupamentoRepositorio : RepositorioBase<produto_agrupamento>
    {
        public produto_agrupamentoRepositorio() { }
        public produto_agrupamentoRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public produto_agrupamentoRepositorio(Action<string> pLog) : base(pLog) { }

        public produto_agrupamento_dados buscaDadosProduto(int pGrupo, int pEmpresa, string pProduto)
        {
            // subgrupoproduto is aliased to subgruproduto so it maps onto the result type's
            // property of that spelling. FirstOrDefault gives null when the product has no
            // grouping row.
            return Contexto.Consultar<produto_agrupamento_dados>("SELECT grupoproduto, subgrupoproduto AS subgruproduto, reduzido, centrocusto, basepara " +
                "FROM public.produto_agrupamento WHERE grupo = @p0 AND empresa = @p1 AND produto = @p2", new object[] { pGrupo, pEmpresa, pProduto }).FirstOrDefault();
        }
    }
}
