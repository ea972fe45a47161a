/*
 * Calls fnc_autoria_detalhe through FuncaoBase.Consultar and returns every row, each column mapped
 * to the property of the same name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_autoria_detalheFuncao : FuncaoBase
    {
        public fnc_autoria_detalheFuncao() { }
        public fnc_autoria_detalheFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_autoria_detalheFuncao(Action<string> pLog) : base(pLog) { }

        public List<fnc_autoria_detalhe> Executar(long pSequencia, string pTabela, bool pAtualizarControle, bool pExcluirRegistroCopia, bool pGravarComandoSQLOrigem, string pSchemaTabela)
        {
            return Consultar<fnc_autoria_detalhe>("fnc_autoria_detalhe", pSequencia, pTabela, pAtualizarControle, pExcluirRegistroCopia, pGravarComandoSQLOrigem, pSchemaTabela);
        }
    }
}
