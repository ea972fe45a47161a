/*
 * Runs the database function fnc_shipment_geraxml for one sequence through the inherited
 * ExecutarFuncao. No result is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_shipment_geraxmlFuncao : FuncaoBase
    {
        public fnc_shipment_geraxmlFuncao() { }
        public fnc_shipment_geraxmlFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_shipment_geraxmlFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// Only the sequence is passed. Any XML the function builds stays in the database, because
        /// this method returns void.
        /// </summary>
        public void Executar(long pSequencia)
        {
            ExecutarFuncao("fnc_shipment_geraxml", pSequencia);
        }
    }
}
