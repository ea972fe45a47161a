/*
 * Hands one log entry for automatic document generation to the database function
 * fnc_gerardocumentoautomatico_log_processar through the inherited ExecutarFuncao. The caller gets
 * nothing back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_gerardocumentoautomatico_log_processarFuncao : FuncaoBase
    {
        public fnc_gerardocumentoautomatico_log_processarFuncao() { }
        public fnc_gerardocumentoautomatico_log_processarFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_gerardocumentoautomatico_log_processarFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>
        /// The seventeen values are passed positionally in this order. The nullable document keys,
        /// issuer code and issue date go through unchanged, so a null reaches the function as a
        /// null argument. An entry that is not tied to a document can therefore leave them empty.
        /// </summary>
        public void Executar(long pSequenciaAutomatica, int pRotinaEmissaoAutomatica, int pCodigoServico, int pTipolog, string pRotina, string pMensagem, int pUsuario,
            int? pTipoDocumento, int? pGrupo, int? pEmpresa, int? pFilial, int? pUnidade, int? pDiferenciadorNumero, int? pSerie, long? pNumeroSequencia,
            string pCnpjCpfCodigoEmissor, DateTime? pDtEmissao)
        {
            ExecutarFuncao("fnc_gerardocumentoautomatico_log_processar", pSequenciaAutomatica, pRotinaEmissaoAutomatica, pCodigoServico, pTipolog, pRotina,
                pMensagem, pUsuario, pTipoDocumento, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumeroSequencia, pCnpjCpfCodigoEmissor, pDtEmissao);
        }
    }
}
