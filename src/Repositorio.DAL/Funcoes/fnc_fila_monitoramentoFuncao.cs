/*
 * Calls fnc_fila_monitoramento for one sequence number and returns the first row, or the type's
 * default when there is none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_fila_monitoramentoFuncao : FuncaoBase
    {
        public fnc_fila_monitoramentoFuncao() { }
        public fnc_fila_monitoramentoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_fila_monitoramentoFuncao(Action<string> pLog) : base(pLog) { }

        public fnc_fila_monitoramento Executar(long pSequencia)
        {
            return Consultar<fnc_fila_monitoramento>("fnc_fila_monitoramento", pSequencia).FirstOrDefault();
        }
    }
}
