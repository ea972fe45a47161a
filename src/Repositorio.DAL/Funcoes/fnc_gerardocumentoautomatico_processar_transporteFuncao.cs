/*
 * Runs fnc_gerardocumentoautomatico_processar_transporte for a user and sequence through the
 * inherited Consultar and returns one typed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerardocumentoautomatico_processar_transporteFuncao : FuncaoBase
    {
        public fnc_gerardocumentoautomatico_processar_transporteFuncao() { }
        public fnc_gerardocumentoautomatico_processar_transporteFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerardocumentoautomatico_processar_transporteFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// Any rows after the first are ignored. An empty result makes FirstOrDefault return the
        /// default, which is null for a class type, so the caller must test for it.
        /// </summary>
        public fnc_gerardocumentoautomatico_processar_transporte Executar(int pUsuario, long pSequencia)
        {
            return Consultar<fnc_gerardocumentoautomatico_processar_transporte>("fnc_gerardocumentoautomatico_processar_transporte", pUsuario, pSequencia).FirstOrDefault();
        }
    }
}
