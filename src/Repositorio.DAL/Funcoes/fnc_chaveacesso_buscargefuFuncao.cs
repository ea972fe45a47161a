/*
 * Looks up one access key through fnc_chaveacesso_buscargefu and returns the first row, or the
 * type's default when there are no rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_chaveacesso_buscargefuFuncao : FuncaoBase
    {
        public fnc_chaveacesso_buscargefuFuncao() { }
        public fnc_chaveacesso_buscargefuFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_chaveacesso_buscargefuFuncao(Action<string> pLog) : base(pLog) { }

        public fnc_chaveacesso_buscargefu Executar(string pChaveAcesso)
        {
            return Consultar<fnc_chaveacesso_buscargefu>("fnc_chaveacesso_buscargefu", pChaveAcesso).FirstOrDefault();
        }
    }
}
