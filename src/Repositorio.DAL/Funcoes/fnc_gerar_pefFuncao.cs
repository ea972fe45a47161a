/*
 * Runs a database function named by the caller, via the inherited ConsultarTexto, and returns the
 * rows typed as fnc_gerar_pef.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerar_pefFuncao : FuncaoBase
    {
        public fnc_gerar_pefFuncao() { }
        public fnc_gerar_pefFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerar_pefFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// The new modifier hides the inherited ExecuteProc, so this typed list comes back only
        /// through a reference of this class.
        /// </summary>
        public new List<fnc_gerar_pef> ExecuteProc(string funcao, params string[] args)
        {
            return ConsultarTexto<fnc_gerar_pef>(funcao, args);
        }
    }
}
