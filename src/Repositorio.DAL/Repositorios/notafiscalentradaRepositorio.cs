using System;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.DAL.Repositorios
{
    public class notafiscalentradaRepositorio : RepositorioBase<notafiscalentrada>
    {
        public notafiscalentradaRepositorio() { }
        public notafiscalentradaRepositorio(BancoContexto pContexto) : base(pContexto) { }
        public notafiscalentradaRepositorio(Action<string> pLog) : base(pLog) { }

        /// <summary>true quando não há nota fiscal de entrada normal do fornecedor com o número e a data.</summary>
        public bool checarDuplicidadeNotaSimples(int pGrupo, int pEmpresa, string pFornecedor, int pNumero, DateTime pDtEmissao)
        {
            return !Get(x => x.grupo == pGrupo && x.empresa == pEmpresa && x.fornecedor == pFornecedor && x.numero == pNumero && x.dtemissao.Date == pDtEmissao.Date).Any();
        }

        /// <summary>true quando não há nota fiscal de entrada normal do fornecedor com o número.</summary>
        public bool checarDuplicidadeNotaSimples(int pGrupo, int pEmpresa, string pFornecedor, int pNumero)
        {
            return !Get(x => x.grupo == pGrupo && x.empresa == pEmpresa && x.fornecedor == pFornecedor && x.numero == pNumero).Any();
        }
    }
}
