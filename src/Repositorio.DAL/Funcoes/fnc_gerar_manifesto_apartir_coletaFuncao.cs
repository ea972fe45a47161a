/*
 * Hides FuncaoBase.ExecuteProc with a version that returns rows, passing the function name and
 * text arguments to ConsultarTexto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerar_manifesto_apartir_coletaFuncao : FuncaoBase
    {
        public fnc_gerar_manifesto_apartir_coletaFuncao() { }
        public fnc_gerar_manifesto_apartir_coletaFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerar_manifesto_apartir_coletaFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// "NULL" in args goes as a null parameter. A call through a FuncaoBase reference still
        /// reaches the void base method instead.
        /// </summary>
        public new List<fnc_gerar_manifesto_apartir_coleta> ExecuteProc(string funcao, params string[] args)
        {
            return ConsultarTexto<fnc_gerar_manifesto_apartir_coleta>(funcao, args);
        }
    }
}
