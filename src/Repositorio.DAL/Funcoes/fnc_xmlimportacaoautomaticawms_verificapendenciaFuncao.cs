/*
 * Runs fnc_xmlimportacaoautomaticawms_verificapendencia through the inherited Consultar and
 * returns all of its rows as a typed list. The input is a group, a company, an optional branch and
 * unit, and an access key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_xmlimportacaoautomaticawms_verificapendenciaFuncao : FuncaoBase
    {
        public fnc_xmlimportacaoautomaticawms_verificapendenciaFuncao() { }
        public fnc_xmlimportacaoautomaticawms_verificapendenciaFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_xmlimportacaoautomaticawms_verificapendenciaFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// A null branch or unit goes to the function as a null argument. The whole list is
        /// returned, so an empty list is a possible result the caller must handle.
        /// </summary>
        public List<fnc_xmlimportacaoautomaticawms_verificapendencia> Executar(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, string pChaveAcesso)
        {
            return Consultar<fnc_xmlimportacaoautomaticawms_verificapendencia>("fnc_xmlimportacaoautomaticawms_verificapendencia", pGrupo, pEmpresa, pFilial, pUnidade, pChaveAcesso);
        }
    }
}
