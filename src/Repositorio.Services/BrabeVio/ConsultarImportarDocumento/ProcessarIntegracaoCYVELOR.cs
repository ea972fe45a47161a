/*
 * Two-step exchange with the CYVELOR REST API inside the caller's Transacao.
 * ProcessarIntegracaoCYVELOR_ImportarPedido fetches the order list and stores each new order as an
 * integracaocyvelor_pedido with situacao 1. ProcessarIntegracaoCYVELOR_GerarColeta turns each
 * situacao 1 order into a pickup through a database function, confirms it to CYVELOR, and sets
 * situacao 2, or 3 when the function reports an error. Generation only sees orders an import has
 * already saved. Both HTTP calls go through ConsumirWebApiCYVELOR, which reports request failures
 * in its erro flag and message instead of throwing.
 */
namespace Repositorio.Services.BrabeVio
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Repositorio.DAL.Contexto;
    using Repositorio.DAL.Funcoes;
    using Repositorio.DAL.Repositorios;
    using Repositorio.Entidades.Repositorios;
    using Repositorio.Services.Maintenance;
    using static Repositorio.Services.Maintenance.Enums;

    public partial class ConsultarImportarDocumento
    {
        /// <summary>
        /// Busca os pedidos na CYVELOR (GET UrlCYVELORGetPedidos) e guarda os que ainda não foram importados.
        /// </summary>
        private void ProcessarIntegracaoCYVELOR_ImportarPedido(Transacao pTransacao, LogIncluir plog)
        {
            // Any exception, such as a response that is not a JSON array, is logged and abandons
            // the rest of the list. Orders handled before it keep their saves, because each order
            // is saved on its own.
            try
            {
                // Without a token no request is sent and the pass ends with a warning.
                if (string.IsNullOrEmpty(ParametroSistema.TokenIntegracaoCYVELOR))
                {
                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarIntegracaoCYVELOR_ImportarPedido", "Para efetuar a integração com a CYVELOR é necessário informar o token de acesso.");
                    return;
                }

                retornoWSCyvelor retorno = ConsumirWebApiCYVELOR(ParametroSistema.UrlCYVELORGetPedidos, enuTipoMetodo.GET, null, plog);
                // A failed GET ends this pass with a warning, and nothing is stored.
                if (retorno.erro)
                {
                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarIntegracaoCYVELOR_ImportarPedido", retorno.mensagem);
                    return;
                }

                using (integracaocyvelor_pedidoRepositorio rep = new integracaocyvelor_pedidoRepositorio(pTransacao.getContext()))
                {
                    // OfType<JObject> skips array items that are not objects, such as numbers or
                    // nulls.
                    foreach (JObject pedido in JArray.Parse(retorno.jsonRetorno).OfType<JObject>())
                    {
                        string id = (string)pedido["id"];
                        // Orders are identified by their id field. An item without one, or whose
                        // id is already stored, is skipped. Example: for
                        // [{"id":"A"},{"id":"B"},{},{"id":"B"}] with A already stored, only B is
                        // saved, once.
                        if (string.IsNullOrEmpty(id) || rep.Find(id) != null)
                            continue;

                        // The whole order is kept as compact JSON for the generation step, with
                        // situacao 1 marking it pending. SaveAll runs after each add, so a later
                        // duplicate in the same list is found by Find.
                        rep.Adicionar(new integracaocyvelor_pedido { id = id, jsonpedido = pedido.ToString(Formatting.None), situacao = 1, dtinc = DateTime.Now });
                        rep.SaveAll();
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarIntegracaoCYVELOR_ImportarPedido", ex, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Gera a coleta de cada pedido pendente e informa à CYVELOR (POST UrlCYVELORPostProcessarFila) que o pedido foi processado.
        /// </summary>
        private void ProcessarIntegracaoCYVELOR_GerarColeta(Transacao pTransacao, LogIncluir plog)
        {
            using (integracaocyvelor_pedidoRepositorio rep = new integracaocyvelor_pedidoRepositorio(pTransacao.getContext()))
            {
                // ToList loads all pending orders before the loop, since each iteration updates
                // and saves rows through the same repository.
                foreach (integracaocyvelor_pedido pedido in rep.Get(x => x.situacao == 1).ToList())
                {
                    // The per-order try keeps one failing order from stopping the others; its
                    // exception is logged with the order id as context.
                    try
                    {
                        // The database function builds the pickup from the stored order and
                        // returns erro, mensagem and the pickup's key fields.
                        var coleta = new fnc_integracaocyvelor_gerarcoletaFuncao(pTransacao.getContext()).Executar(pedido.id);
                        // Only a successful pickup is confirmed to CYVELOR. On a function error
                        // nothing is sent, and the order goes straight to situacao 3.
                        if (!coleta.erro)
                        {
                            // Example body for order A whose pickup got number 123:
                            // {"id":"A","status":"processed","pickupNumber":123}.
                            string json = new JObject { ["id"] = pedido.id, ["status"] = "processed", ["pickupNumber"] = coleta.numero }.ToString(Formatting.None);
                            retornoWSCyvelor retorno = ConsumirWebApiCYVELOR(ParametroSistema.UrlCYVELORPostProcessarFila, enuTipoMetodo.POST, json, plog);
                            if (retorno.erro)
                            {
                                // a coleta já gerada é reaproveitada na próxima tentativa
                                plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarIntegracaoCYVELOR_GerarColeta", retorno.mensagem, pedido.id);
                                // Skipping the update leaves the order at situacao 1, so a later
                                // call picks it up again.
                                continue;
                            }
                        }

                        // Reached after a confirmed POST or after a function error: 2 for success,
                        // 3 for error. mensagem keeps the function's text in both cases.
                        pedido.situacao = coleta.erro ? 3 : 2;
                        pedido.mensagem = coleta.mensagem;
                        pedido.dtalt = DateTime.Now;
                        // Only the three named columns are written, and they are saved at once so
                        // each order's status is stored before the next one is handled.
                        rep.Atualizar(pedido, "situacao", "mensagem", "dtalt");
                        rep.SaveAll();
                        // Function errors are logged as warnings, not errors. The entry carries
                        // the pickup's grupo, empresa, filial, unidade, diferenciadornumero, serie
                        // and numero.
                        plog.GravarLog(coleta.erro ? enuTipoLog.Warning : enuTipoLog.Debug, ToString() + ".ProcessarIntegracaoCYVELOR_GerarColeta", coleta.mensagem, pedido.id,
                            null, coleta.grupo, coleta.empresa, coleta.filial, coleta.unidade, coleta.diferenciadornumero, coleta.serie, coleta.numero, null, null);
                    }
                    catch (Exception ex)
                    {
                        plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarIntegracaoCYVELOR_GerarColeta", pContexto: pedido.id, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                    }
                }
            }
        }

        /// <summary>
        /// Chamada à API REST da CYVELOR (JSON, token no cabeçalho Authorization).
        /// </summary>
        private retornoWSCyvelor ConsumirWebApiCYVELOR(string cUrl, enuTipoMetodo pMetodo, string cJsonEnvio, LogIncluir plog)
        {
            // The result starts as success and only the catch switches it to failure, so callers
            // must check erro. jsonEnvio echoes the body passed in, which is null for GET.
            retornoWSCyvelor retorno = new retornoWSCyvelor { erro = false, mensagem = "WebAPI consumida com sucesso!", jsonEnvio = cJsonEnvio };
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(new Uri(cUrl));
                // The HTTP verb is the enum member's name, so GET and POST become the method
                // strings directly.
                request.Method = pMetodo.ToString();
                request.Accept = "application/json";
                request.Headers[HttpRequestHeader.Authorization] = "Bearer " + ParametroSistema.TokenIntegracaoCYVELOR;
                // HttpWebRequest.Timeout is in milliseconds, so TimeOutClientWebService is taken
                // as milliseconds.
                request.Timeout = ParametroSistema.TimeOutClientWebService;

                if (pMetodo == enuTipoMetodo.POST)
                {
                    // A null body is sent as an empty one. ContentLength must equal the bytes
                    // written, which is why the UTF-8 bytes are built first. Example: {"id":"é"}
                    // is 10 characters but 11 bytes.
                    byte[] corpo = Encoding.UTF8.GetBytes(cJsonEnvio ?? "");
                    request.ContentType = "application/json";
                    request.ContentLength = corpo.Length;
                    using (Stream dataStream = request.GetRequestStream())
                        dataStream.Write(corpo, 0, corpo.Length);
                }

                // GetResponse throws for error statuses such as 404 or 500 as well as for network
                // failures, so those replies end in the catch. On success the whole body is read
                // into jsonRetorno.
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader readStream = new StreamReader(response.GetResponseStream()))
                    retorno.jsonRetorno = readStream.ReadToEnd();
            }
            catch (Exception ex)
            {
                // Any failure in the request, from a malformed URL to a timeout, becomes erro with
                // the URL and the exception message in mensagem.
                retorno.erro = true;
                retorno.mensagem = string.Format("Url WebAPI: {0}, Message: {1}", cUrl, ex.Message);
            }

            // Each call is logged at debug level with its outcome message and the body sent,
            // whether it succeeded or not.
            plog.GravarLog(enuTipoLog.Debug, ToString() + ".ConsumirWebApiCYVELOR", retorno.mensagem, cJsonEnvio);
            return retorno;
        }
    }
}
