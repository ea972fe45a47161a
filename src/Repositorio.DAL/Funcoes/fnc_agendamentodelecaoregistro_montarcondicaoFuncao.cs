/*
 * Hides FuncaoBase.ExecuteProc with a version that returns rows: it calls the named function with
 * text arguments through ConsultarTexto, where the text "NULL" becomes a null parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_agendamentodelecaoregistro_montarcondicaoFuncao : FuncaoBase
    {
        public fnc_agendamentodelecaoregistro_montarcondicaoFuncao() { }
        public fnc_agendamentodelecaoregistro_montarcondicaoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_agendamentodelecaoregistro_montarcondicaoFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// This is new, not an override, so a call through a FuncaoBase reference still runs the
        /// base void ExecuteProc, which returns no rows.
        /// </summary>
        public new List<fnc_agendamentodelecaoregistro_montarcondicao> ExecuteProc(string funcao, params string[] args)
        {
            return ConsultarTexto<fnc_agendamentodelecaoregistro_montarcondicao>(funcao, args);
        }
    }
}
