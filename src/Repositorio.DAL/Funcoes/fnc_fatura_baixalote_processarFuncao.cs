/*
 * Calls fnc_fatura_baixalote_processar through FuncaoBase.Consultar and keeps only the first
 * result row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_fatura_baixalote_processarFuncao : FuncaoBase
    {
        public fnc_fatura_baixalote_processarFuncao() { }
        public fnc_fatura_baixalote_processarFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_fatura_baixalote_processarFuncao(Action<string> pLog) : base(pLog) { }

        public fnc_fatura_baixalote_processar Executar(string pAcao, int pUsuario, int pGrupo, int pEmpresa, int pFilial, int pUnidade, long pId)
        {
            return Consultar<fnc_fatura_baixalote_processar>("fnc_fatura_baixalote_processar", pAcao, pUsuario, pGrupo, pEmpresa, pFilial, pUnidade, pId).FirstOrDefault();
        }
    }
}
