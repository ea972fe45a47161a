/*
 * Reads the export file queue through fnc_exportacaoarquivo_buscaregistro_tipoenvio and returns
 * all rows, mapped by column name.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_exportacaoarquivo_buscaregistro_tipoenvioFuncao : FuncaoBase
    {
        public fnc_exportacaoarquivo_buscaregistro_tipoenvioFuncao() { }
        public fnc_exportacaoarquivo_buscaregistro_tipoenvioFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_exportacaoarquivo_buscaregistro_tipoenvioFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Registros pendentes da fila (os filhos do registro pai, quando informado), com o destino; quantidade 0 = todos.</summary>
        public List<fnc_exportacaoarquivo_buscaregistro_tipoenvio> Executar(int? pGrupo, int? pEmpresa, long? pIdRegistroPai, int? pTipoEnvio, DateTime? pDataInclusao, int pQuantidade)
        {
            return Consultar<fnc_exportacaoarquivo_buscaregistro_tipoenvio>("fnc_exportacaoarquivo_buscaregistro_tipoenvio", pGrupo, pEmpresa, pIdRegistroPai, pTipoEnvio, pDataInclusao, pQuantidade);
        }
    }
}
