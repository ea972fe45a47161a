/*
 * Runs fnc_gerardocumentoautomatico_processar_pef for a user and sequence through the inherited
 * Consultar and returns one typed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerardocumentoautomatico_processar_pefFuncao : FuncaoBase
    {
        public fnc_gerardocumentoautomatico_processar_pefFuncao() { }
        public fnc_gerardocumentoautomatico_processar_pefFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerardocumentoautomatico_processar_pefFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// Only the first row is returned. With no rows FirstOrDefault yields the default, which is
        /// null for a class type, so callers must check it.
        /// </summary>
        public fnc_gerardocumentoautomatico_processar_pef Executar(int pUsuario, long pSequencia)
        {
            return Consultar<fnc_gerardocumentoautomatico_processar_pef>("fnc_gerardocumentoautomatico_processar_pef", pUsuario, pSequencia).FirstOrDefault();
        }
    }
}
