/*
 * Calls fnc_despesaoperacional_processar_servico through FuncaoBase.Consultar and returns all
 * result rows, each mapped by column name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_despesaoperacional_processar_servicoFuncao : FuncaoBase
    {
        public fnc_despesaoperacional_processar_servicoFuncao() { }
        public fnc_despesaoperacional_processar_servicoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_despesaoperacional_processar_servicoFuncao(Action<string> pLog) : base(pLog) { }

        public List<fnc_despesaoperacional_processar_servico> Executar(int pUsuario, int pGrupo, int pEmpresa, int pFilial, int pUnidade, long pId)
        {
            return Consultar<fnc_despesaoperacional_processar_servico>("fnc_despesaoperacional_processar_servico", pUsuario, pGrupo, pEmpresa, pFilial, pUnidade, pId);
        }
    }
}
