/*
 * Calls fnc_contaapagar_pef_compor for a group, company and sequence, and returns all rows mapped
 * by column name.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_contaapagar_pef_comporFuncao : FuncaoBase
    {
        public fnc_contaapagar_pef_comporFuncao() { }
        public fnc_contaapagar_pef_comporFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_contaapagar_pef_comporFuncao(Action<string> pLog) : base(pLog) { }

        public List<fnc_contaapagar_pef_compor> Executar(int pGrupo, int pEmpresa, long pSequencia)
        {
            return Consultar<fnc_contaapagar_pef_compor>("fnc_contaapagar_pef_compor", pGrupo, pEmpresa, pSequencia);
        }
    }
}
