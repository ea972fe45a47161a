/*
 * Calls fnc_atualizar_esquema_auditoria for one table and schema through FuncaoBase.Consultar and
 * keeps only one result row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_atualizar_esquema_auditoriaFuncao : FuncaoBase
    {
        public fnc_atualizar_esquema_auditoriaFuncao() { }
        public fnc_atualizar_esquema_auditoriaFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_atualizar_esquema_auditoriaFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// FirstOrDefault drops any rows after the first; when there are no rows, the result is the
        /// type's default.
        /// </summary>
        public fnc_atualizar_esquema_auditoria Executar(string pTabela, string pSchemaTabela)
        {
            return Consultar<fnc_atualizar_esquema_auditoria>("fnc_atualizar_esquema_auditoria", pTabela, pSchemaTabela).FirstOrDefault();
        }
    }
}
