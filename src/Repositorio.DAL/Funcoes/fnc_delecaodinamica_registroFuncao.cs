/*
 * Deletes rows from a table through fnc_delecaodinamica_registro and offers table maintenance
 * commands. The table name and condition go straight into the SQL text, and the other values are
 * bound as parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_delecaodinamica_registroFuncao : FuncaoBase
    {
        public fnc_delecaodinamica_registroFuncao() { }
        public fnc_delecaodinamica_registroFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_delecaodinamica_registroFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Exclui até pQuantidade registros de pTabela com pCampoData anterior a pDiasPermanecer dias e que atendam pCondicao
        /// (a condição chega com as aspas já dobradas, e vai como literal).</summary>
        public fnc_delecaodinamica_registro Executar(string pTabela, string pCampoData, int pDiasPermanecer, int pQuantidade, string pCondicao, bool pExcluir)
        {
            // Because the condition is placed as a literal between @p3 and the last placeholder,
            // pExcluir binds to @p4 even though it is the sixth SQL argument. This works because
            // Consultar is not used and only five values are bound.
            return Contexto.Consultar<fnc_delecaodinamica_registro>("SELECT * FROM fnc_delecaodinamica_registro(@p0,@p1,@p2,@p3,'" + pCondicao + "',@p4)",
                new object[] { pTabela, pCampoData, pDiasPermanecer, pQuantidade, pExcluir }).FirstOrDefault();
        }

        /// <summary>
        /// The table name is concatenated as written, so it must already be a valid, correctly
        /// quoted identifier.
        /// </summary>
        public void ExecutarVacuumANALYZE(string pTabela)
        {
            Contexto.Executar("VACUUM ANALYZE " + pTabela);
        }

        /// <summary>
        /// In PostgreSQL, VACUUM can't run inside a transaction block, and VACUUM FULL locks the
        /// table exclusively. Call these commands on a context without a transaction opened by
        /// Begin.
        /// </summary>
        public void ExecutarVacuumFULL(string pTabela)
        {
            Contexto.Executar("VACUUM FULL " + pTabela);
        }

        public void ExecutarREINDEX(string pTabela)
        {
            Contexto.Executar("REINDEX TABLE " + pTabela);
        }
    }
}
