/*
 * Calls fnc_coleta_processar_importarxml through FuncaoBase.Consultar and keeps only the first
 * result row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_coleta_processar_importarxmlFuncao : FuncaoBase
    {
        public fnc_coleta_processar_importarxmlFuncao() { }
        public fnc_coleta_processar_importarxmlFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_coleta_processar_importarxmlFuncao(Action<string> pLog) : base(pLog) { }

        public fnc_coleta_processar_importarxml Executar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, string pChaveAcesso, int pUsuario, long pId)
        {
            return Consultar<fnc_coleta_processar_importarxml>("fnc_coleta_processar_importarxml", pGrupo, pEmpresa, pFilial, pUnidade, pChaveAcesso, pUsuario, pId).FirstOrDefault();
        }
    }
}
