/*
 * Reads one value from fnc_define_horariolocal as a scalar instead of through Consultar, because
 * the function returns a single value, not rows.
 */
using System;
using Repositorio.DAL.Contexto;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_define_horariolocalFuncao : FuncaoBase
    {
        public fnc_define_horariolocalFuncao() { }
        public fnc_define_horariolocalFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_define_horariolocalFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Data e hora local da filial.</summary>
        public DateTime Executar(int pGrupo, int pEmpresa, int pFilial)
        {
            // Convert.ToDateTime throws if the scalar can't be converted to a date.
            return Convert.ToDateTime(Contexto.ExecutarEscalar("SELECT fnc_define_horariolocal(@p0, @p1, @p2)", new object[] { pGrupo, pEmpresa, pFilial }));
        }
    }
}
