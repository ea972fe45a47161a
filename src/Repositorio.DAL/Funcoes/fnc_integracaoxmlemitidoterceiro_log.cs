/*
 * Calls fnc_integracaoxmlemitidoterceiro_log as a SELECT and discards its result, through an
 * owned, shared or logging context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_integracaoxmlemitidoterceiro_log : FuncaoBase
    {
        public fnc_integracaoxmlemitidoterceiro_log() { }
        public fnc_integracaoxmlemitidoterceiro_log(BancoContexto pContexto) : base(pContexto) { }
        public fnc_integracaoxmlemitidoterceiro_log(Action<string> pLog) : base(pLog) { }

        /// <summary>Registra o erro da geração do documento de um XML importado.</summary>
        public void Executar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, string pChaveAcesso, string pMensagem)
        {
            // ExecutarFuncao sends typed values, so these ints and strings reach the function in
            // this order with their .NET types. The call joins any transaction already open on the
            // context.
            ExecutarFuncao("fnc_integracaoxmlemitidoterceiro_log", pGrupo, pEmpresa, pFilial, pUnidade, pChaveAcesso, pMensagem);
        }
    }
}
