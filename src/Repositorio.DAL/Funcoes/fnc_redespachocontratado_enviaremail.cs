/*
 * Calls fnc_redespachocontratado_enviaremail for one document and returns every row it produces,
 * mapped by column name onto fnc_redespachocontratado_enviaremailRetorno.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_redespachocontratado_enviaremail : FuncaoBase
    {
        public fnc_redespachocontratado_enviaremail() { }
        public fnc_redespachocontratado_enviaremail(BancoContexto pContexto) : base(pContexto) { }
        public fnc_redespachocontratado_enviaremail(Action<string> pLog) : base(pLog) { }

        /// <summary>Grava o e-mail do redespacho contratado para o redespachante; devolve o erro, ou vazio.</summary>
        public List<fnc_redespachocontratado_enviaremailRetorno> Executar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int? pDiferenciadorNumero, long? pNumero)
        {
            // A null differentiator or number is sent as an untyped NULL (see Comando), which the
            // server resolves against the function's parameter type.
            return Consultar<fnc_redespachocontratado_enviaremailRetorno>("fnc_redespachocontratado_enviaremail", pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pNumero);
        }
    }
}
