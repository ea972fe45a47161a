/*
 * Runs fnc_gerardocumentoautomatico_processar_mdfe for a user and sequence through the inherited
 * Consultar and returns a single typed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerardocumentoautomatico_processar_mdfeFuncao : FuncaoBase
    {
        public fnc_gerardocumentoautomatico_processar_mdfeFuncao() { }
        public fnc_gerardocumentoautomatico_processar_mdfeFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerardocumentoautomatico_processar_mdfeFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// FirstOrDefault discards any rows after the first. An empty result gives the type's
        /// default, which is null for a class, instead of throwing.
        /// </summary>
        public fnc_gerardocumentoautomatico_processar_mdfe Executar(int pUsuario, long pSequencia)
        {
            return Consultar<fnc_gerardocumentoautomatico_processar_mdfe>("fnc_gerardocumentoautomatico_processar_mdfe", pUsuario, pSequencia).FirstOrDefault();
        }
    }
}
