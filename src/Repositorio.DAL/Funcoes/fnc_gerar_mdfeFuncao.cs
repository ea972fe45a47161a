/*
 * Runs a database function whose name the caller supplies, passing it and the string arguments to
 * the inherited ConsultarTexto, and returns the rows read as fnc_gerar_mdfe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerar_mdfeFuncao : FuncaoBase
    {
        public fnc_gerar_mdfeFuncao() { }
        public fnc_gerar_mdfeFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerar_mdfeFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// The new modifier hides the inherited ExecuteProc, so a caller holding this object as
        /// FuncaoBase reaches the base member, not this typed list.
        /// </summary>
        public new List<fnc_gerar_mdfe> ExecuteProc(string funcao, params string[] args)
        {
            return ConsultarTexto<fnc_gerar_mdfe>(funcao, args);
        }
    }
}
