/*
 * Calls fnc_gerar_cte_apartir_notafiscalclientexml through FuncaoBase.Consultar and returns every
 * result row, mapped by column name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerar_cte_apartir_notafiscalclientexmlFuncao : FuncaoBase
    {
        public fnc_gerar_cte_apartir_notafiscalclientexmlFuncao() { }
        public fnc_gerar_cte_apartir_notafiscalclientexmlFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerar_cte_apartir_notafiscalclientexmlFuncao(Action<string> pLog) : base(pLog) { }

        public List<fnc_gerar_cte_apartir_notafiscalclientexml> Executar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pNumero, int pFilialDestino, int pUnidadeDestino, int pUsuario, long pSequencia)
        {
            return Consultar<fnc_gerar_cte_apartir_notafiscalclientexml>("fnc_gerar_cte_apartir_notafiscalclientexml", pGrupo, pEmpresa, pFilial, pUnidade, pNumero, pFilialDestino, pUnidadeDestino, pUsuario, pSequencia);
        }
    }
}
