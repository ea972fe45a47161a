using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_integracaocyvelor_gerarcoletaFuncao : FuncaoBase
    {
        public fnc_integracaocyvelor_gerarcoletaFuncao() { }
        public fnc_integracaocyvelor_gerarcoletaFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_integracaocyvelor_gerarcoletaFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Gera (uma vez) a coleta do pedido CYVELOR importado; devolve as chaves da coleta ou o erro.</summary>
        public fnc_integracaocyvelor_gerarcoleta Executar(string pIdPedido)
        {
            return Consultar<fnc_integracaocyvelor_gerarcoleta>("fnc_integracaocyvelor_gerarcoleta", pIdPedido).FirstOrDefault();
        }
    }
}
