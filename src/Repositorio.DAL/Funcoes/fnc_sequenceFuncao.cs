using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_sequenceFuncao : FuncaoBase
    {
        public fnc_sequenceFuncao() { }
        public fnc_sequenceFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_sequenceFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Próximo número da tabela ('schema.tabela').</summary>
        public long Executar(string pTabela)
        {
            return Convert.ToInt64(Contexto.ExecutarEscalar("SELECT fnc_sequence(@p0)", new object[] { pTabela }));
        }
    }
}
