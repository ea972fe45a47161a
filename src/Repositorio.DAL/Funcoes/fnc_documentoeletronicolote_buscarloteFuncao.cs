/*
 * Fetches a batch of electronic documents through fnc_documentoeletronicolote_buscarlote and
 * returns every row, mapped by column name.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_documentoeletronicolote_buscarloteFuncao : FuncaoBase
    {
        public fnc_documentoeletronicolote_buscarloteFuncao() { }
        public fnc_documentoeletronicolote_buscarloteFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_documentoeletronicolote_buscarloteFuncao(Action<string> pLog) : base(pLog) { }

        public List<fnc_documentoeletronicolote_buscarlote> Executar(int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, int pQtdPorLote, int pDiaAnterior, bool pSomenteTipoInclusao)
        {
            return Consultar<fnc_documentoeletronicolote_buscarlote>("fnc_documentoeletronicolote_buscarlote", pTipoDocumento, pGrupo, pEmpresa, pFilial, pQtdPorLote, pDiaAnterior, pSomenteTipoInclusao);
        }
    }
}
