/*
 * Fetches the next number for a table from the database function fnc_sequence, optionally scoped
 * by group, company and branch. The call is a scalar SELECT on Contexto.
 */
using System;
using Repositorio.DAL.Contexto;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_sequenceFuncao : FuncaoBase
    {
        public fnc_sequenceFuncao() { }
        public fnc_sequenceFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_sequenceFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Próximo número da tabela para as chaves informadas.</summary>
        public long Executar(string pTabela, int? pGrupo = null, int? pEmpresa = null, int? pFilial = null)
        {
            // The four values bind to @p0 through @p3 in order, and omitted keys go in as nulls.
            // Convert.ToInt64 turns a null scalar into 0.
            return Convert.ToInt64(Contexto.ExecutarEscalar("SELECT fnc_sequence(@p0,@p1,@p2,@p3)", new object[] { pTabela, pGrupo, pEmpresa, pFilial }));
        }
    }
}
