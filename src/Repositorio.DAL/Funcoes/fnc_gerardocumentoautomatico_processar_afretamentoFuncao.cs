/*
 * Runs fnc_gerardocumentoautomatico_processar_afretamento for a user and sequence through the
 * inherited Consultar and returns one typed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerardocumentoautomatico_processar_afretamentoFuncao : FuncaoBase
    {
        public fnc_gerardocumentoautomatico_processar_afretamentoFuncao() { }
        public fnc_gerardocumentoautomatico_processar_afretamentoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerardocumentoautomatico_processar_afretamentoFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// FirstOrDefault keeps only the first row the function returns. With no rows the caller
        /// gets the type's default, which is null for a class, so callers must check for it.
        /// </summary>
        public fnc_gerardocumentoautomatico_processar_afretamento Executar(int pUsuario, long pSequencia)
        {
            return Consultar<fnc_gerardocumentoautomatico_processar_afretamento>("fnc_gerardocumentoautomatico_processar_afretamento", pUsuario, pSequencia).FirstOrDefault();
        }
    }
}
