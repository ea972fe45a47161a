/*
 * Runs the database function fnc_gerardocumentoautomatico_processar_gerenciamentorisco with a user
 * and a sequence through the inherited Consultar, and returns one typed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerardocumentoautomatico_processar_gerenciamentoriscoFuncao : FuncaoBase
    {
        public fnc_gerardocumentoautomatico_processar_gerenciamentoriscoFuncao() { }
        public fnc_gerardocumentoautomatico_processar_gerenciamentoriscoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerardocumentoautomatico_processar_gerenciamentoriscoFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// Only the first row is kept. If the function yields none, FirstOrDefault returns the
        /// type's default, which is null for a class type, and the caller has to handle that case.
        /// </summary>
        public fnc_gerardocumentoautomatico_processar_gerenciamentorisco Executar(int pUsuario, long pSequencia)
        {
            return Consultar<fnc_gerardocumentoautomatico_processar_gerenciamentorisco>("fnc_gerardocumentoautomatico_processar_gerenciamentorisco", pUsuario, pSequencia).FirstOrDefault();
        }
    }
}
