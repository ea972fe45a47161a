/*
 * Calls fnc_dratevioi_notafiscalentrada_buscarxml through FuncaoBase.Consultar and returns only
 * the first row it produces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_dratevioi_notafiscalentrada_buscarxmlFuncao : FuncaoBase
    {
        public fnc_dratevioi_notafiscalentrada_buscarxmlFuncao() { }
        public fnc_dratevioi_notafiscalentrada_buscarxmlFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_dratevioi_notafiscalentrada_buscarxmlFuncao(Action<string> pLog) : base(pLog) { }

        public fnc_dratevioi_notafiscalentrada_buscarxml Executar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, string pChaveAcesso, int pUsuario, string pAcao, long pSequencia)
        {
            return Consultar<fnc_dratevioi_notafiscalentrada_buscarxml>("fnc_dratevioi_notafiscalentrada_buscarxml", pGrupo, pEmpresa, pFilial, pUnidade, pChaveAcesso, pUsuario, pAcao, pSequencia).FirstOrDefault();
        }
    }
}
