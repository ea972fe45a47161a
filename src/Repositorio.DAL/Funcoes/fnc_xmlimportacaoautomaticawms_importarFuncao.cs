/*
 * Runs fnc_xmlimportacaoautomaticawms_importar for an id and a user through the inherited
 * Consultar and returns one typed row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_xmlimportacaoautomaticawms_importarFuncao : FuncaoBase
    {
        public fnc_xmlimportacaoautomaticawms_importarFuncao() { }
        public fnc_xmlimportacaoautomaticawms_importarFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_xmlimportacaoautomaticawms_importarFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// The id comes before the user, the reverse of the processar wrappers. An empty result
        /// gives the default, which is null for a class.
        /// </summary>
        public fnc_xmlimportacaoautomaticawms_importar Executar(long pId, int pUsuario)
        {
            return Consultar<fnc_xmlimportacaoautomaticawms_importar>("fnc_xmlimportacaoautomaticawms_importar", pId, pUsuario).FirstOrDefault();
        }
    }
}
