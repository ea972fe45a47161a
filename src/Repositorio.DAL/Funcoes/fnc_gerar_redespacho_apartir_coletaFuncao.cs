/*
 * Calls the database function fnc_gerar_redespacho_apartir_coleta through the inherited Consultar
 * and returns every row it yields as a typed list. The origin document keys, destination branch
 * and unit, user and sequence all go in as plain values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerar_redespacho_apartir_coletaFuncao : FuncaoBase
    {
        public fnc_gerar_redespacho_apartir_coletaFuncao() { }
        public fnc_gerar_redespacho_apartir_coletaFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerar_redespacho_apartir_coletaFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// The arguments follow the function name in a fixed positional order, so swapping two of
        /// them silently fills the wrong database parameter. No row is filtered or reduced here.
        /// </summary>
        public List<fnc_gerar_redespacho_apartir_coleta> Executar(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero, int pFilialDestino, int pUnidadeDestino, int pUsuario, long pSequencia)
        {
            return Consultar<fnc_gerar_redespacho_apartir_coleta>("fnc_gerar_redespacho_apartir_coleta", pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero, pFilialDestino, pUnidadeDestino, pUsuario, pSequencia);
        }
    }
}
