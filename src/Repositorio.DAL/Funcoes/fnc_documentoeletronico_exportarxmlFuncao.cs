using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;

namespace Repositorio.DAL.Funcoes
{
    public class fnc_documentoeletronico_exportarxmlFuncao : FuncaoBase
    {
        public fnc_documentoeletronico_exportarxmlFuncao() { }
        public fnc_documentoeletronico_exportarxmlFuncao(BancoContexto pContexto) : base(pContexto) { }
        public fnc_documentoeletronico_exportarxmlFuncao(Action<string> pLog) : base(pLog) { }

        /// <summary>XML do documento eletrônico de chave informada; pComProtocolo 1 = autorizado com o protocolo, pCancelado 1 = também o cancelado, pTipoXml "PROC".</summary>
        public List<fnc_documentoeletronico_exportarxml> Executar(int pTipoDocumento, string pChaveAcesso, int pComProtocolo, int pCancelado, string pTipoXml)
        {
            return Consultar<fnc_documentoeletronico_exportarxml>("fnc_documentoeletronico_exportarxml", pTipoDocumento, pChaveAcesso, pComProtocolo, pCancelado, pTipoXml);
        }

        /// <summary>XML autorizado do documento (evento Null) ou o do seu evento (Cancelamento, CartaCorrecao).</summary>
        public List<fnc_documentoeletronico_exportarxml> Executar(int pTipoDocumento, string pChaveAcesso, int pTipoEvento)
        {
            return Consultar<fnc_documentoeletronico_exportarxml>("fnc_documentoeletronico_exportarxml", pTipoDocumento, pChaveAcesso, pTipoEvento);
        }
    }
}
