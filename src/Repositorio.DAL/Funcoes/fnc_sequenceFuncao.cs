using System;
using Repositorio.DAL.Contexto;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_sequenceFuncao : FuncaoBase
    {
        public fnc_sequenceFuncao() { }
        public fnc_sequenceFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_sequenceFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Próximo número da tabela para as chaves informadas (fnc_sequence).</summary>
        public long Executar(string pTabela, int pGrupo, int pEmpresa, int pFilial)
        {
            return Convert.ToInt64(Contexto.ExecutarEscalar("SELECT fnc_sequence(@p0, @p1, @p2, @p3)", new object[] { pTabela, pGrupo, pEmpresa, pFilial }));
        }
    }
}
