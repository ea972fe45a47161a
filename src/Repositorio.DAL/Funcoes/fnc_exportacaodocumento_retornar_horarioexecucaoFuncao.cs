/*
 * Calls fnc_exportacaodocumento_retornar_horarioexecucao through FuncaoBase.Consultar and returns
 * all rows, each mapped by column name.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_exportacaodocumento_retornar_horarioexecucaoFuncao : FuncaoBase
    {
        public fnc_exportacaodocumento_retornar_horarioexecucaoFuncao() { }
        public fnc_exportacaodocumento_retornar_horarioexecucaoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_exportacaodocumento_retornar_horarioexecucaoFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Execuções devidas dos horários de exportação de documento (de uma exportação, quando informada).</summary>
        public List<fnc_exportacaodocumento_retornar_horarioexecucao> Executar(long? pIdExportacaoDocumento)
        {
            return Consultar<fnc_exportacaodocumento_retornar_horarioexecucao>("fnc_exportacaodocumento_retornar_horarioexecucao", pIdExportacaoDocumento);
        }
    }
}
