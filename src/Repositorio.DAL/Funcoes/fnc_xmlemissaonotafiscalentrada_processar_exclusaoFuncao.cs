/*
 * Runs fnc_xmlemissaonotafiscalentrada_processar_exclusao for a user and sequence through the
 * inherited Consultar and returns one typed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_xmlemissaonotafiscalentrada_processar_exclusaoFuncao : FuncaoBase
    {
        public fnc_xmlemissaonotafiscalentrada_processar_exclusaoFuncao() { }
        public fnc_xmlemissaonotafiscalentrada_processar_exclusaoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_xmlemissaonotafiscalentrada_processar_exclusaoFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// FirstOrDefault keeps only the first row. If the function returns no rows, the caller
        /// gets the type's default, which is null for a class type, and must handle it.
        /// </summary>
        public fnc_xmlemissaonotafiscalentrada_processar_exclusao Executar(int pUsuario, long pSequencia)
        {
            return Consultar<fnc_xmlemissaonotafiscalentrada_processar_exclusao>("fnc_xmlemissaonotafiscalentrada_processar_exclusao", pUsuario, pSequencia).FirstOrDefault();
        }
    }
}
