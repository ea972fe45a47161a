/*
 * Runs the database function fnc_gerardocumentoautomatico_processar_programacaoembarque with a
 * user and a sequence through the inherited Consultar, and returns a single typed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerardocumentoautomatico_processar_programacaoembarqueFuncao : FuncaoBase
    {
        public fnc_gerardocumentoautomatico_processar_programacaoembarqueFuncao() { }
        public fnc_gerardocumentoautomatico_processar_programacaoembarqueFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerardocumentoautomatico_processar_programacaoembarqueFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// FirstOrDefault keeps the first row and drops the rest. When the function returns
        /// nothing, the result is the type's default, which is null for a class, rather than an
        /// exception.
        /// </summary>
        public fnc_gerardocumentoautomatico_processar_programacaoembarque Executar(int pUsuario, long pSequencia)
        {
            return Consultar<fnc_gerardocumentoautomatico_processar_programacaoembarque>("fnc_gerardocumentoautomatico_processar_programacaoembarque", pUsuario, pSequencia).FirstOrDefault();
        }
    }
}
