/*
 * Gives access to the database context and log setup of FuncaoBase. It declares only the three
 * constructors, and each one passes its argument to the base.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_schema_manutencaoFuncao : FuncaoBase
    {
        public fnc_schema_manutencaoFuncao() { }
        public fnc_schema_manutencaoFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_schema_manutencaoFuncao(Action<string> pLog) : base(pLog) { }
    }
}
