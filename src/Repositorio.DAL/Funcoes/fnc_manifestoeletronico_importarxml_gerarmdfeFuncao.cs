/*
 * Runs fnc_manifestoeletronico_importarxml_gerarmdfe through the inherited Consultar and returns
 * all of its rows as a typed list. The input is the company keys, a user, an access key and a
 * sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_manifestoeletronico_importarxml_gerarmdfeFuncao : FuncaoBase
    {
        public fnc_manifestoeletronico_importarxml_gerarmdfeFuncao() { }
        public fnc_manifestoeletronico_importarxml_gerarmdfeFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_manifestoeletronico_importarxml_gerarmdfeFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// Unlike the single-row wrappers, this method returns the whole list with no
        /// FirstOrDefault. Callers must therefore handle several rows or an empty list.
        /// </summary>
        public List<fnc_manifestoeletronico_importarxml_gerarmdfe> Executar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pUsuario, string pChaveAcesso, long pSequencia)
        {
            return Consultar<fnc_manifestoeletronico_importarxml_gerarmdfe>("fnc_manifestoeletronico_importarxml_gerarmdfe", pGrupo, pEmpresa, pFilial, pUnidade, pUsuario, pChaveAcesso, pSequencia);
        }
    }
}
