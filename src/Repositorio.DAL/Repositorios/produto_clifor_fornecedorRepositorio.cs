/*
 * Repository for produto_clifor_fornecedor rows that maps a supplier's product code to the
 * company's own product through the base's Find. Its constructors let it share a BancoContexto or
 * take a log callback.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class produto_clifor_fornecedorRepositorio : RepositorioBase<produto_clifor_fornecedor>
    {
        public produto_clifor_fornecedorRepositorio() { }
        public produto_clifor_fornecedorRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public produto_clifor_fornecedorRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>Produto do grupo/empresa ligado ao código de produto (tipo de combustível) do fornecedor.</summary>
        public string buscaProdutoPorProdutoOrigem(int pGrupo, int pEmpresa, int? pProdutoOrigem, string pFornecedor)
        {
            // Find receives its key values in the order grupo, empresa, fornecedor, then the
            // origin code converted to text. A missing row yields null through ?.
            return Find(pGrupo, pEmpresa, pFornecedor, Convert.ToString(pProdutoOrigem))?.produto;
        }
    }
}
