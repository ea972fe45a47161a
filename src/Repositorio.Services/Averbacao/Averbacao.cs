/*
 * Calls the EDIWS cargo insurance registration service for one document and turns the outcome into
 * a log instruction instead of an exception. AverbarDocumento always returns gravarlog true and
 * the routine name; the service's sucesso flag, or an exception, selects the log type.
 */
using System;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.Averbacao
{
    /// <summary>
    ///     Averbação do seguro de carga de um documento pelo EDIWS (Averbacao.asmx); devolve o que o chamador deve gravar no log.
    /// </summary>
    public class Averbacao
    {
        /// <summary>
        /// Returned to the caller, which writes it to the log.
        /// </summary>
        public class retornoaverbardocumento
        {
            public bool gravarlog { get; set; }
            public enuTipoLog tipolog { get; set; }
            public string rotina { get; set; }
            public string mensagem { get; set; }
        }

        public retornoaverbardocumento AverbarDocumento(string pUrl, string pChaveAcessoWs, int pGrupo, int pEmpresa, long pSequencia)
        {
            retornoaverbardocumento retorno = new retornoaverbardocumento { gravarlog = true, rotina = ToString() + ".AverbarDocumento" };
            string cDocumento = string.Format("Averbação seguro grupo: {0}, empresa: {1}, sequencia: {2}", pGrupo, pEmpresa, pSequencia);
            try
            {
                using (global::Services.WS.AverbacaoWS.Averbacao ws = new global::Services.WS.AverbacaoWS.Averbacao())
                {
                    ws.Url = pUrl;
                    global::Services.WS.AverbacaoWS.RetornoWSDrateVio retornoWs = ws.AverbarDocumento(pChaveAcessoWs, pGrupo, pEmpresa, pSequencia);

                    // The message starts with the grupo, empresa and sequencia text, so each log
                    // entry identifies the document.
                    retorno.tipolog = retornoWs.sucesso ? enuTipoLog.Information : enuTipoLog.Error;
                    retorno.mensagem = string.Format("{0}: {1}", cDocumento, retornoWs.mensagem);
                }
            }
            catch (Exception ex)
            {
                // Exceptions, such as an unreachable service, also become Error entries, and pUrl
                // is added to show which endpoint was called.
                retorno.tipolog = enuTipoLog.Error;
                retorno.mensagem = string.Format("{0}, Url WebService: {1}: {2}", cDocumento, pUrl, ex.Message);
            }
            return retorno;
        }
    }
}
