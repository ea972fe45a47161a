/*
 * Passes a service code and an optional date to the database function
 * fnc_gerenciamentoservico_atualizarultimaexecucao through the inherited ExecutarFuncao, and
 * returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao : FuncaoBase
    {
        public fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao() { }
        public fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// The date defaults to null, so a caller that omits it sends a null argument to the
        /// function. What the function does with a null date is decided in the database.
        /// </summary>
        public void Executar(int pCodigoServico, DateTime? pDataUltimaExecucao = null)
        {
            ExecutarFuncao("fnc_gerenciamentoservico_atualizarultimaexecucao", pCodigoServico, pDataUltimaExecucao);
        }
    }
}
