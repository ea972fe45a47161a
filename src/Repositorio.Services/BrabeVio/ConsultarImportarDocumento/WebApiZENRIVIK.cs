/*
 * Talks to the ZENRIVIK web API by posting XML over HTTP and recording the outcomes.
 * DownloadNFeCTe reads the NF-e access keys listed inside a CT-e's XML, asks the API for each NF-e
 * not yet stored, imports the returned XML and then marks the CT-e's integration record as
 * finished. UploadCTeSubcontratacao sends a batch of subcontracting CT-es in one request and moves
 * the matching integration records to success. Both go through ConsumirWebApiZENRIVIK, which
 * reports failure in a RetornoWebApiZENRIVIK instead of throwing, and through
 * GravarRetornoZenrivik, which stores each request/response pair when that is enabled.
 * Repositories in both methods share the caller's Transacao context, and errors go to the supplied
 * LogIncluir with the class-level event log name and source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using System.Net;
using System.IO;
using Repositorio.Entidades.BrabeVio.ZENRIVIK;
using System.Text.RegularExpressions;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Entidades.Repositorios;
using System.Diagnostics;
using System.Text;

namespace Repositorio.Services.BrabeVio
{
    public partial class ConsultarImportarDocumento
    {
        /// <summary>
        /// Windows event log name and source, passed to the logger and to
        /// EventoWindows.GravarEvento whenever these methods record an error.
        /// </summary>
        static string EventoWindowsLog = "Pelvivio-IDEEService";
        static string EventoWindowsFonte = "ServicoImportacaoDocumentoEletronico";

        /// <summary>
        /// Controle de execução das Threads
        /// </summary>
        private class ControleEmissao
        {
            public string processo { get; set; }
            public string controle { get; set; }
            public DateTime dtexecucao { get; set; }
            public System.Threading.Thread thrd { get; set; }
        }

        /// <summary>
        /// Lista de Threads em execução
        /// </summary>
        private List<ControleEmissao> ControleExecucaoThread = new List<ControleEmissao>();

        public bool bNonStop = true;

        /// <summary>
        /// Downloads the NF-es referenced by a CT-e. It returns early without touching the
        /// integration record when the URL is missing, when neither infDoc nor infCteComp is found,
        /// or when any API step fails. The record reaches Finalizado only after the key loop ends
        /// without returning, or when the CT-e is a value complement (infCteComp).
        /// </summary>
        private void DownloadNFeCTe(xmldocumentoeletronico pXmlCte, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            // The environment value must equal "producao" exactly (ordinal, case-sensitive) to
            // pick the production URL. Any other value, null included, selects the homologation
            // URL.
            string cUrlNFeWebAPI = this.ParametroSistema.AmbienteIntegracaoZENRIVIK == "producao" ? this.ParametroSistema.UrlProducaoWSNFeConsultaZENRIVIK : this.ParametroSistema.UrlHomologWSNFeConsultaZENRIVIK;
            try
            {
                // With no URL configured, the call only writes a Debug log entry; nothing is
                // requested or updated.
                if (string.IsNullOrEmpty(cUrlNFeWebAPI))
                {
                    string msg = "URL webservice Consulta NFe não informado.";
                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".DownloadNFeCTe", msg, null, null, null, null, null, null, null, null, null, null, null, pXmlCte.chaveacesso);
                    return;
                }

                //PRIMEIRO: consultar a chave de acesso da nfe que consta na tag <infDoc>
                string patternInfDoc = "" +
                "<infCte.*?Id=\"CTe" + pXmlCte.chaveacesso + "\".*?>.*?" +
                    "<infDoc>(.*?)</infDoc>" +
                ".*?</infCte>";

                //deve criar um objeto Regex, informando patternInfDoc
                Match matchInfDoc = Regex.Match(pXmlCte.conteudoxml, patternInfDoc, RegexOptions.Multiline | RegexOptions.Singleline | RegexOptions.IgnoreCase);

                // The pattern anchors on the infCte whose Id is "CTe" plus this CT-e's access key
                // and captures the body of the first infDoc inside it. Singleline lets .*? cross
                // line breaks; Multiline has no effect because the pattern uses no ^ or $ anchors.
                if (matchInfDoc.Success)
                {
                    // Group 1 is the raw inner text of infDoc, not a key; the keys are pulled out
                    // of it below.
                    var pChaveNfeparaConsulta = matchInfDoc.Groups[1].Value;

                    //tem que fazer um loop no grupo infDoc, pois tem ocorrencia da tag <chave> para cada nfe, no mesmo CTe.
                    string patternInfNFe = @"<infNFe>.*?<chave>([0-9]{44})</chave>.*?</infNFe>";
                    // Only chave values of exactly 44 digits inside an infNFe element count. For
                    // example, an infDoc with three infNFe blocks yields three matches, visited in
                    // document order.
                    Match matchInfNFe = Regex.Match(pChaveNfeparaConsulta, patternInfNFe, RegexOptions.Multiline | RegexOptions.Singleline | RegexOptions.IgnoreCase);

                    // Each iteration handles one NF-e key. Running out of matches falls through to
                    // the final status update.
                    while (matchInfNFe.Success)
                    {
                        string cChaveAcessoNFe = matchInfNFe.Groups[1].Value;
                        // The loop advances to the next match before doing any work, so every
                        // continue below moves on to the following key instead of repeating the
                        // current one.
                        matchInfNFe = matchInfNFe.NextMatch();

                        using (xmldocumentoeletronicoRepositorio xmldocRepositorio = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                        {
                            // NF-es whose access key is already stored are skipped, and no request
                            // is sent for them.
                            var pXmlNfe = xmldocRepositorio.Get(x => x.chaveacesso == cChaveAcessoNFe).FirstOrDefault();

                            if (pXmlNfe != null)
                                continue;
                        }

                        //Gerar requisição para consulta NF-es, com as chaves nfes que encontrar.
                        var cXmlEnvioNFe = GerarRequisicaoEnvDocSubNFe(cChaveAcessoNFe);

                        //chamar WebAPI ZENRIVIK para consulta NF-e
                        RetornoWebApiZENRIVIK pRetNfe = this.ConsumirWebApiZENRIVIK(cUrlNFeWebAPI, cXmlEnvioNFe, plog);

                        // The exchange is stored with the NF-e key as its consult identifier
                        // before the error flag is checked. Failed calls are therefore recorded
                        // too, with a null response.
                        this.GravarRetornoZenrivik(pTransacao, plog, (int)TipoConsultaZenrivik.DownloadNfesCte, cXmlEnvioNFe, pRetNfe.xmlRetorno, cChaveAcessoNFe);

                        // When the HTTP call failed, this block is skipped and the message logged
                        // below is the one built by ConsumirWebApiZENRIVIK.
                        if (!pRetNfe.erro)
                        {
                            retDocSubNFe deserializeZenrivikNFe = retDocSubNFe.Deserialize(pRetNfe.xmlRetorno);

                            if (deserializeZenrivikNFe == null)
                            {
                                string msg = "Retorno webservice consulta NFe: serialização do xml retornou nulo.";
                                plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".DownloadNFeCTe", msg, null, null, null, null, null, null, null, null, null, null, null, pXmlCte.chaveacesso);
                                return;
                            }

                            if (deserializeZenrivikNFe.Control == null)
                            {
                                string msg = "Retorno webservice consulta NFe: tag Control está nula.";
                                plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".DownloadNFeCTe", msg, null, null, null, null, null, null, null, null, null, null, null, pXmlCte.chaveacesso);
                                return;
                            }

                            // Only control code "001" is accepted. Any other code is logged with
                            // its description and ends the method for this CT-e.
                            if (deserializeZenrivikNFe.Control.Cod != "001")
                            {
                                string msg = string.Format("Código retorno webservice consulta NFe: {0}; Mensagem: {1}", deserializeZenrivikNFe.Control.Cod, deserializeZenrivikNFe.Control.xDesc);
                                plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".DownloadNFeCTe", msg, null, null, null, null, null, null, null, null, null, null, null, pXmlCte.chaveacesso);
                                return;
                            }

                            // A missing xXMLNFe, or a non-empty string returned by
                            // IncluirXmlDocumentoEletronico, sends the loop to the next key. When
                            // inclusion returns null or empty, the method returns at once, so the
                            // remaining keys and the Finalizado update are not reached in that
                            // call.
                            if (deserializeZenrivikNFe.grupoDoc.xXMLNFe == null || !string.IsNullOrEmpty(IncluirXmlDocumentoEletronico(pTransacao, plog,
                                this.ParametroSistema.GrupoImportacaoXmlZENRIVIK, this.ParametroSistema.EmpresaImportacaoXmlZENRIVIK,
                                this.ParametroSistema.FilialImportacaoXmlZENRIVIK, deserializeZenrivikNFe.grupoDoc.xXMLNFe, cChaveAcessoNFe,
                                13, null, null, null, null, null)))
                            {
                                continue;
                            }
                            return;
                        }

                        // Reached only when the HTTP call reported erro; both the loop and the
                        // method stop here.
                        string msgErro = string.Format("Retorno webservice consulta NFe: {0}", pRetNfe.mensagem);
                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".DownloadNFeCTe", msgErro, null, null, null, null, null, null, null, null, null, null, null, pXmlCte.chaveacesso);
                        return;
                    }
                }
                else
                {
                    // With no infDoc, the CT-e is checked for an infCteComp group inside the same
                    // infCte.
                    string patternInfCteComp = "" +
                        "<infCte.*?Id=\"CTe" + pXmlCte.chaveacesso + "\".*?>.*?" +
                            "<infCteComp>(.*?)</infCteComp>" +
                        ".*?</infCte>";

                    Match matchInfdIfCteComp = Regex.Match(pXmlCte.conteudoxml, patternInfCteComp, RegexOptions.Multiline | RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    // A complement CT-e carries no NF-e keys to download. After a warning is
                    // logged, it falls through and is marked Finalizado like a completed download.
                    if (matchInfdIfCteComp.Success)
                    {
                        string msg = "Retorno webservice consulta NFe: tag infCteComp encontrada, ct-e complementar de valores.";
                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".DownloadNFeCTe", msg, null, null, null, null, null, null, null, null, null, null, null, pXmlCte.chaveacesso);
                    }
                    else
                    {
                        // Neither group is present, so the integration record is left untouched.
                        string msg = "Retorno webservice consulta NFe: tag  infDoc não encontrada.";
                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".DownloadNFeCTe", msg, null, null, null, null, null, null, null, null, null, null, null, pXmlCte.chaveacesso);
                        return;
                    }
                }

                // Looks up the integration record by the CT-e key and writes nothing if none
                // exists. Only downloadxmlnfe and dtalt are updated.
                using (xmlintegracaovblogRepositorio xmlZenrivikRep = new xmlintegracaovblogRepositorio(pTransacao.getContext()))
                {
                    var xmlZenrivik = xmlZenrivikRep.Get(x => x.chaveacessocte == pXmlCte.chaveacesso).FirstOrDefault();

                    if (xmlZenrivik != null)
                    {
                        xmlZenrivik.downloadxmlnfe = (int)DownloadXmlZenrivik.Finalizado;
                        xmlZenrivik.dtalt = DateTime.Now;

                        xmlZenrivikRep.Atualizar(xmlZenrivik, "downloadxmlnfe", "dtalt");
                        xmlZenrivikRep.SaveAll();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unexpected exception ends the method here and is logged with the CT-e key,
                // together with the Windows event log name and source.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".DownloadNFeCTe", pChaveAcesso: pXmlCte.chaveacesso, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Sends every CT-e in pUploadCTe in a single request built by
        /// GerarRequisicaoEnvDocSubUploadCTe, then walks the per-document result list in the
        /// response.
        /// </summary>
        private void UploadCTeSubcontratacao(List<LstUploadCTe> pUploadCTe, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            // Same environment rule as the download: only "producao" selects the production URL.
            string cUrlCTeUploadWebAPI = this.ParametroSistema.AmbienteIntegracaoZENRIVIK == "producao" ? this.ParametroSistema.UrlProducaoWSCTeUploadZENRIVIK : this.ParametroSistema.UrlHomologWSCTeUploadZENRIVIK;

            // Declared outside the loop but reset for each returned document, so its value
            // reflects only the document currently being handled.
            bool temIntegracao = false;

            try
            {
                if (string.IsNullOrEmpty(cUrlCTeUploadWebAPI))
                {
                    string msg = "URL webservice upload CTe não informado.";
                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".UploadCTeSubcontratacao", msg, null, null, null, null, null, null, null, null, null, null, null, null);
                    return;
                }

                string cXmlEnvioCTe = GerarRequisicaoEnvDocSubUploadCTe(pUploadCTe);

                //chamar WebAPI ZENRIVIK para upload CT-e
                RetornoWebApiZENRIVIK pRetCTe = this.ConsumirWebApiZENRIVIK(cUrlCTeUploadWebAPI, cXmlEnvioCTe, plog);

                // Upload exchanges are stored with a null consult identifier; see
                // GravarRetornoZenrivik.
                this.GravarRetornoZenrivik(pTransacao, plog, (int)TipoConsultaZenrivik.UploadCteSubcontratacao, cXmlEnvioCTe, pRetCTe.xmlRetorno);

                if (!pRetCTe.erro)
                {
                    retrecepDocSub deserializeZenrivikCTe = retrecepDocSub.Deserialize(pRetCTe.xmlRetorno);
                    if (deserializeZenrivikCTe == null)
                    {
                        string msg = "Retorno Deserialize nulo.";
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".UploadCTeSubcontratacao", msg, pRetCTe.xmlRetorno, null, null, null, null, null, null, null, null, null, null, null);
                        return;
                    }

                    if (deserializeZenrivikCTe.grupoDoc == null)
                    {
                        string msg = "GrupoDoc nulo.";
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".UploadCTeSubcontratacao", msg, null, null, null, null, null, null, null, null, null, null, null, null);
                        return;
                    }

                    // Each returned document gets its own repository and its own try/catch. An
                    // exception on one document is logged with its key, and the loop goes on with
                    // the next.
                    foreach (RetDoc xmlRet in deserializeZenrivikCTe.grupoDoc.RetDoc)
                    {
                        using (xmlintegracaovblogRepositorio xmlZenrivikRep = new xmlintegracaovblogRepositorio(pTransacao.getContext()))
                        {
                            try
                            {
                                // Codes "001" and "041" are both handled as accepted. Any other
                                // code is only logged as a warning with the document key.
                                if (new List<string>() { "001", "041" }.Contains(xmlRet.Cod))
                                {
                                    temIntegracao = false;
                                    string chaveAcessoCTeIntegracao = null;

                                    // Several upload entries can share the same subcontracting
                                    // key, and each one's integration key is looked up.
                                    // chaveAcessoCTeIntegracao keeps the last entry's key and
                                    // stays null when no entry matches; that value is what the
                                    // message below reports.
                                    foreach (var lstCTe in pUploadCTe.Where(x => x.chaveacessoCTe == xmlRet.chDoc))
                                    {
                                        chaveAcessoCTeIntegracao = lstCTe.chaveacessoCTeIntegracao;

                                        var xmlZenrivik = xmlZenrivikRep.Get(x => x.chaveacessocte == lstCTe.chaveacessoCTeIntegracao).FirstOrDefault();

                                        if (xmlZenrivik != null)
                                        {
                                            temIntegracao = true;
                                            // Only records still waiting for the ZENRIVIK response
                                            // move to Sucesso; records in another state count as
                                            // found but are not changed. Example: two matching
                                            // entries, one waiting and one already Sucesso,
                                            // produce one update and no log message.
                                            if (xmlZenrivik.enviarctesubcontratacao == (int)SubcontratacaoZenrivik.AAguardarRetornoZenrivik)
                                            {
                                                xmlZenrivik.enviarctesubcontratacao = (int)SubcontratacaoZenrivik.Sucesso;
                                                xmlZenrivik.dtalt = DateTime.Now;

                                                xmlZenrivikRep.Atualizar(xmlZenrivik, "enviarctesubcontratacao", "dtalt");
                                                xmlZenrivikRep.SaveAll();
                                            }
                                        }
                                    }

                                    // Logged when no matching entry had an integration record,
                                    // including when chDoc matched no entry at all.
                                    if (!temIntegracao)
                                    {
                                        string msg = string.Format("Documento não encontrado CT-e Integração: {0}, CT-e SubContratação: {1}.", chaveAcessoCTeIntegracao, xmlRet.chDoc);
                                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".UploadCTeSubcontratacao", msg, null, null, null, null, null, null, null, null, null, null, null, null);
                                    }
                                }
                                else
                                {
                                    string msg = string.Format("Código retorno webservice upload CTe: {0}; Mensagem: {1}", xmlRet.Cod, xmlRet.Desc);
                                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".UploadCTeSubcontratacao", msg, null, null, null, null, null, null, null, null, null, null, null, xmlRet.chDoc);
                                }
                            }
                            catch (Exception ex)
                            {
                                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".UploadCTeSubcontratacao", pChaveAcesso: xmlRet.chDoc, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                            }
                        }
                    }
                }
                else
                {
                    // Transport failure: the message from ConsumirWebApiZENRIVIK is logged at
                    // Debug level and no record changes.
                    string msg = string.Format("Retorno webservice upload CTe: {0}", pRetCTe.mensagem);
                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".UploadCTeSubcontratacao", msg, null, null, null, null, null, null, null, null, null, null, null, null);
                }
            }

            catch (Exception ex)
            {
                // Catches failures outside the per-document try blocks, such as request building
                // or deserialization, and also writes a Windows event.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".UploadCTeSubcontratacao", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Stores one request/response pair in integracaovblog_retorno, with a consult identifier
        /// whose meaning depends on pTipoConsulta. It does nothing when HabilitarGravarXmlZENRIVIK
        /// is off, and it logs exceptions here instead of passing them to the caller.
        /// </summary>
        private void GravarRetornoZenrivik(Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog, int pTipoConsulta, string pXmlEnvio, string pXmlRetorno, string cChaveAcesso = null)
        {
            if (!this.ParametroSistema.HabilitarGravarXmlZENRIVIK)
                return;

            try
            {
                // The default identifier "0" is kept for any type not handled below and whenever
                // the stored NSU parameter is empty.
                string pNsuConsulta = "0";

                // For origin uploads and cancellations, the identifier is the last NSU saved in
                // the company parameters, read through plog.GravaLog rather than pTransacao.
                // Example: a parameter holding "1500" stores "1500"; an empty value stores "0".
                if (pTipoConsulta == (int)TipoConsultaZenrivik.UploadCteOrigem)
                {
                    using (gerenciamentoservico_parametroRepositorio parRep = new gerenciamentoservico_parametroRepositorio(plog.GravaLog))
                    {
                        var par = parRep.Find((int)enuParametro.AIE_Empresa, "UltimaNSUImportadaZENRIVIK");

                        if (!string.IsNullOrEmpty(par.valorparametro))
                            pNsuConsulta = par.valorparametro;
                    }
                }
                else if (pTipoConsulta == (int)TipoConsultaZenrivik.CanceladosOrigem)
                {
                    using (gerenciamentoservico_parametroRepositorio parRep = new gerenciamentoservico_parametroRepositorio(plog.GravaLog))
                    {
                        var par = parRep.Find((int)enuParametro.AIE_Empresa, "UltimaNSUImportadaZENRIVIK_CTeCancelado");

                        if (!string.IsNullOrEmpty(par.valorparametro))
                            pNsuConsulta = par.valorparametro;
                    }
                }
                else if (pTipoConsulta == (int)TipoConsultaZenrivik.DownloadNfesCte)
                {
                    // NF-e downloads use the NF-e access key as the identifier, while
                    // subcontracting uploads store null.
                    pNsuConsulta = cChaveAcesso;
                }
                else if (pTipoConsulta == (int)TipoConsultaZenrivik.UploadCteSubcontratacao)
                {
                    pNsuConsulta = null;
                }

                // The row is written through a repository built on plog.GravaLog, not on the
                // caller's Transacao.
                using (integracaovblog_retornoRepositorio ivblogRetRepositorio = new integracaovblog_retornoRepositorio(plog.GravaLog))
                {
                    integracaovblog_retorno ret = new integracaovblog_retorno();

                    ret.tipoconsulta = pTipoConsulta;

                    ret.nsuconsulta = pNsuConsulta;
                    ret.xmlenvio = pXmlEnvio;
                    ret.xmlretorno = pXmlRetorno;
                    ret.dtinc = DateTime.Now;

                    ivblogRetRepositorio.IncluirZENRIVIKRetorno(ret);
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".GravarRetornoZenrivik", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Faz chamada à WebAPI ZENRIVIK
        /// </summary>
        /// <param name="cUrlWebAPI">Url WebAPI ZENRIVIK</param>
        /// <param name="cXmlEnvio">Xml da requisição</param>
        public RetornoWebApiZENRIVIK ConsumirWebApiZENRIVIK(string cUrlWebAPI, string cXmlEnvio, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            // Logs the URL and the request body at Debug level before sending.
            string msg = string.Format("Consumindo WebAPI URL: {0}", cUrlWebAPI);
            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ConsumirWebApiZENRIVIK", msg, cXmlEnvio, null, null, null, null, null, null, null, null, null, null);

            RetornoWebApiZENRIVIK retorno = new RetornoWebApiZENRIVIK();
            string responseData = null;

            // The result starts as a success; only the catch block switches it to an error.
            retorno.erro = false;
            retorno.mensagem = "WebAPI consumida com sucesso!";

            // xmlEnvio is filled first so the caller has the request body even when the call
            // fails.
            retorno.xmlEnvio = cXmlEnvio;

            try
            {
                // For a URI that is not http or https, the cast yields null and setting Method
                // then throws; the catch turns that into an error result.
                WebRequest request = WebRequest.Create(new Uri(cUrlWebAPI)) as HttpWebRequest;

                var request2 = request as HttpWebRequest;
                request2.Method = "POST";
                request2.ContentType = "application/xml";
                request2.Accept = "application/xml";
                // HttpWebRequest.Timeout is in milliseconds and applies to GetRequestStream and
                // GetResponse.
                request2.Timeout = this.ParametroSistema.TimeOutClientWebServiceZENRIVIK;

                // The body is encoded as UTF-8, and ContentLength is the byte count rather than
                // the character count. For example, "ç" counts as two bytes.
                byte[] byteArray = Encoding.UTF8.GetBytes(cXmlEnvio);
                request2.ContentLength = byteArray.Length;

                //Write request data to the request stream
                using (Stream dataStream = request2.GetRequestStream())
                {
                    dataStream.Write(byteArray, 0, byteArray.Length);
                }

                // GetResponse throws WebException for non-success HTTP statuses, so those
                // responses go to the catch block and their body is not read.
                using (HttpWebResponse response = request2.GetResponse() as HttpWebResponse)
                {
                    using (StreamReader readStream = new StreamReader(response.GetResponseStream()))
                    {
                        // The body is read with StreamReader's default UTF-8 and byte-order-mark
                        // detection, then normalized by prepareResponseData.
                        responseData = prepareResponseData(readStream.ReadToEnd());
                    }
                }
            }
            catch (Exception ex)
            {
                string clearMsg = ex.Message == null ? "" : ex.Message;
                string clearInner = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string clearStack = ex.StackTrace == null ? "" : ex.StackTrace;

                // Message, inner exception, stack trace and URL are written both to the Windows
                // event log and to plog.
                Repositorio.Util.EventoWindows.GravarEvento(
                        EventoWindowsLog, 
                        EventoWindowsFonte,
                        string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Url WebService: {3}", clearMsg, clearInner, clearStack, cUrlWebAPI), 
                        EventLogEntryType.Error); 

                msg = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}" + Environment.NewLine + " Url WebService: {3}.", clearMsg,
                        clearInner, clearStack, cUrlWebAPI);
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ConsumirWebApiZENRIVIK", msg);

                // The same formatted text becomes the result's mensagem, which callers log as-is.
                retorno.erro = true;
                retorno.mensagem = msg;
            }

            // On failure responseData is still null, so every error result has a null xmlRetorno.
            retorno.xmlRetorno = responseData;

            return retorno;
        }

        /// <summary>
        /// Substitui as entidades XML de retorno de carro (CR) pela quebra de linha adequada.
        /// </summary>
        private static string prepareResponseData(string responseData)
        {
            if (responseData == null)
            {
                return null;
            }

            // If the body already contains line feeds, the CR entities are removed; otherwise they
            // become Environment.NewLine. Example: "a&#xD;&#xA;b" with no "\n" becomes "a",
            // NewLine, "b", while "x\n&#xD;y" becomes "x\ny".
            var lineEnding = responseData.Contains("\n")
                ? string.Empty
                : Environment.NewLine;

            // The CR+LF pair is replaced before the lone CR, so one pair yields a single line
            // ending rather than two.
            responseData = responseData.Replace("&#xD;&#xA;", lineEnding).Replace("&#xD;", lineEnding);
            return responseData;
        }

        /// <summary>
        /// Inicializa a classe de retorno de consulta ZENRIVIK
        /// </summary>
        public class RetornoWebApiZENRIVIK
        {
            /// <summary>
            /// Erro de processamento WebAPI = true; Caso contrario = false
            /// </summary>
            public bool erro { get; set; }

            /// <summary>
            /// Mensagem de erro
            /// </summary>
            public string mensagem { get; set; }

            /// <summary>
            /// Request XML as sent; it is filled even when the call fails.
            /// </summary>
            public string xmlEnvio { get; set; }

            /// <summary>
            /// Xml Resposta da WebAPI ZENRIVIK
            /// </summary>
            public string xmlRetorno { get; set; }
        }
   
        /// <summary>
        /// Same erro/mensagem shape as RetornoWebApiZENRIVIK, with JSON request and response text
        /// in place of XML.
        /// </summary>
        public class retornoWSCyvelor
        {
            /// <summary>
            /// Erro de processamento WebAPI = true; Caso contrario = false
            /// </summary>
            public bool erro { get; set; }

            /// <summary>
            /// Mensagem de erro
            /// </summary>
            public string mensagem { get; set; }

            public string jsonEnvio { get; set; }

            public string jsonRetorno { get; set; }
        }

        /// <summary>
        /// One entry per CT-e to upload. UploadCTeSubcontratacao matches chaveacessoCTe against
        /// each returned chDoc and uses chaveacessoCTeIntegracao to find the integration record to
        /// update.
        /// </summary>
        private class LstUploadCTe
        {
            public string chaveacessoCTeIntegracao { get; set; }            
            public string chaveacessoCTe { get; set; }            
            public string conteudoxml { get; set; }            
        }
    }
}
