/*
 * Runs the database function fnc_shipment_verifica_condicao for a sequence and a table name
 * through the inherited ExecutarFuncao, and returns nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_shipment_verifica_condicaoFuncao : FuncaoBase
    {
        public fnc_shipment_verifica_condicaoFuncao() { }
        public fnc_shipment_verifica_condicaoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_shipment_verifica_condicaoFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// The sequence is passed first and the table name second, matching the function's
        /// positional parameters. The table is sent as plain text.
        /// </summary>
        public void Executar(long pSequencia, string pTabela)
        {
            ExecutarFuncao("fnc_shipment_verifica_condicao", pSequencia, pTabela);
        }
    }
}
