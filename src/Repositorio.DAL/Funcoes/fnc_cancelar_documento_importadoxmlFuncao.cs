/*
 * Calls fnc_cancelar_documento_importadoxml through FuncaoBase.Consultar and returns only its
 * first row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_cancelar_documento_importadoxmlFuncao : FuncaoBase
    {
        public fnc_cancelar_documento_importadoxmlFuncao() { }
        public fnc_cancelar_documento_importadoxmlFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_cancelar_documento_importadoxmlFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>Cancela o documento gerado do XML importado de chave informada com os dados do cancelamento recebido.</summary>
        public fnc_cancelar_documento_importadoxml Executar(int pTipoDocumento, string pChaveAcesso, DateTime? pDtCancelamento, long? pNumeroProtocolo, string pMotivo)
        {
            return Consultar<fnc_cancelar_documento_importadoxml>("fnc_cancelar_documento_importadoxml", pTipoDocumento, pChaveAcesso, pDtCancelamento, pNumeroProtocolo, pMotivo).FirstOrDefault();
        }
    }
}
