/*
 * Pulls cancelled-CTe notices from the ZENRIVIK web API and marks the matching stored documents as
 * cancelled. It also hands flagged integration records to an NFe download and uploads
 * subcontracting CTe XML in batches. The Gerar* builders produce the XML request bodies: each
 * fills credentials from ParametroSistema, serializes, then strips the schema namespace
 * declarations and the XML declaration with regex. The cancelled-CTe flow reads the last imported
 * NSU from the parameter table to build its request, then advances that same parameter as it
 * processes each returned item, so the next run resumes after the highest NSU seen. Each of the
 * three processing methods catches and logs exceptions instead of propagating them, and every
 * repository they open shares the caller's Transacao context.
 */
namespace Repositorio.Services.BrabeVio
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Repositorio.DAL.Contexto;
    using Repositorio.DAL.Repositorios;
    using static Repositorio.Services.Maintenance.Enums;
    using Repositorio.DAL.Funcoes;
    using Repositorio.Services.Maintenance;
    using Repositorio.Entidades.BrabeVio.ZENRIVIK;

    public partial class ConsultarImportarDocumento
    {
        /// <summary>
        /// Builds an NSU-based request, calls the cancelled-CTe endpoint and records the raw
        /// exchange. On a "001" reply it applies each cancellation to the stored document with the
        /// same access key.
        /// </summary>
        private void ProcessarIntegracaoZENRIVIK_CTeCancelado(Transacao pTransacao, LogIncluir plog)
        {
            // Only the exact value "producao" selects the production URL; any other value,
            // including null or a different case, uses the homologation URL.
            string sUrlWS = (ParametroSistema.AmbienteIntegracaoZENRIVIK == "producao" ? ParametroSistema.UrlProducaoWSCTeCanceladoZENRIVIK : ParametroSistema.UrlHomologWSCTeCanceladoZENRIVIK);
            string sRequisicao;
            RetornoWebApiZENRIVIK oRetWebApi;

            try
            {
                // Without both credentials no request is built or sent; the run ends with a
                // warning only.
                if (string.IsNullOrEmpty(ParametroSistema.AutenticacaoTokenZENRIVIK) || string.IsNullOrEmpty(ParametroSistema.AutenticacaoUsuarioZENRIVIK))
                {
                    string msg = "Para efetuar a integração com a ZENRIVIK é necessário informar o usuário e token de autenticação.";
                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_CTeCancelado", msg);
                    return;
                }

                // Passing true makes the request carry the NSU stored under the cancelled-CTe
                // parameter rather than the general one.
                sRequisicao = this.GerarRequisicaoEnvDocSub(pTransacao, plog, true);

                oRetWebApi = this.ConsumirWebApiZENRIVIK(sUrlWS, sRequisicao, plog);
                
                // The request and response are persisted before the error flag is checked, so
                // failed calls are recorded as well.
                this.GravarRetornoZenrivik(pTransacao, plog, (int)TipoConsultaZenrivik.CanceladosOrigem, sRequisicao, oRetWebApi.xmlRetorno);

                if (oRetWebApi.erro == false)
                {
                    retDocSubCanc oRetDocSubCanc = retDocSubCanc.Deserialize(oRetWebApi.xmlRetorno);

                    if (oRetDocSubCanc != null)
                    {
                        if (oRetDocSubCanc.Control != null)
                        {
                            // Only code "001" leads to processing. Any other code is logged with
                            // its description, and a null Control or null deserialization result
                            // ends the method silently.
                            if (oRetDocSubCanc.Control.Cod == "001")
                            {
                                if (oRetDocSubCanc.gZip != null)
                                {
                                    foreach (grupoDocCanc xmlCanc in oRetDocSubCanc.gZip.grupoDoc)
                                    {
                                        // The per-item try means a bad item is logged with its NSU
                                        // and key, and the loop moves on to the next item.
                                        try
                                        {
                                            using (xmldocumentoeletronicoRepositorio oRepXml = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                                            {
                                                // The match is by access key alone, with no
                                                // document-type filter; the first match is used if
                                                // several share the key.
                                                var xmlCTeCanc = oRepXml.Get(x => x.chaveacesso == xmlCanc.CHV_CTE).FirstOrDefault();

                                                if (xmlCTeCanc != null)
                                                {
                                                    // A document that already has a cancellation date is
                                                    // left untouched, so a repeated notice only produces
                                                    // a warning.
                                                    if (xmlCTeCanc.dtcancelamento == null)
                                                    {
                                                        xmlCTeCanc.dtalt = DateTime.Now;
                                                        xmlCTeCanc.dtcancelamento = xmlCanc.DT_CANC;
                                                        // A non-numeric protocol throws here and is caught
                                                        // by the per-item handler, so that document keeps no
                                                        // cancellation data.
                                                        xmlCTeCanc.numeroprotocolocancelamento = Convert.ToInt64(xmlCanc.nProt_CANC);
                                                        xmlCTeCanc.motivocancelamento = "CANCELAMENTO RECEBIDO ATRAVES DA INTEGRAÇÃO ZENRIVIK";
                                                        xmlCTeCanc.cancelardocumentoidee = (int)enuCancelarDocumentoIDEE.Sim;
                                                        // Only the listed columns are written. SaveAll runs
                                                        // per document, so earlier items stay saved even if
                                                        // a later one fails.
                                                        oRepXml.Atualizar(xmlCTeCanc, "dtalt", "dtcancelamento", "numeroprotocolocancelamento", "motivocancelamento", "cancelardocumentoidee");
                                                        oRepXml.SaveAll();
                                                    }
                                                    else
                                                    {
                                                        string msg = "Já consta dados de cancelamento para este documento.";
                                                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_CTeCancelado", msg, pContexto: xmlCanc.nProt_CANC, pChaveAcesso: xmlCanc.CHV_CTE);
                                                    }
                                                }
                                                else
                                                {
                                                    string msg = String.Format("Chave de acesso: {0}, não encontrada.", xmlCanc.CHV_CTE);
                                                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_CTeCancelado", msg, pContexto: xmlCanc.nProt_CANC, pChaveAcesso: xmlCanc.CHV_CTE);
                                                }
                                            }

                                            // The NSU cursor advances whether the document was
                                            // updated, already cancelled or not found, so an
                                            // unmatched key is not requested again.
                                            if (!string.IsNullOrEmpty(xmlCanc.NSU))
                                            {
                                                using (gerenciamentoservico_parametroRepositorio oRepParam = new gerenciamentoservico_parametroRepositorio(pTransacao.getContext()))
                                                {
                                                    // This inner try keeps a cursor failure from being
                                                    // reported as a document failure and logs it with
                                                    // the NSU as context.
                                                    try
                                                    {
                                                        var oParametro = oRepParam.Find((int)enuParametro.AIE_Empresa, enuParametroSub.UltimaNSUImportadaZENRIVIK_CTeCancelado.ToString());

                                                        var oNSUAtual = Convert.ToInt64(xmlCanc.NSU);
                                                        // An empty stored value counts as 0, so the first
                                                        // NSU received always moves the cursor.
                                                        var oNSUBanco = string.IsNullOrEmpty(oParametro.valorparametro) ? 0 : Convert.ToInt64(oParametro.valorparametro);

                                                        // The cursor only moves forward. If the stored value
                                                        // is 120, an item with NSU 118 changes nothing and
                                                        // an item with NSU 125 stores "125"; items arriving
                                                        // out of order cannot move it back.
                                                        if (oNSUAtual > oNSUBanco)
                                                        {
                                                            oParametro.valorparametro = xmlCanc.NSU;
                                                            oRepParam.Atualizar(oParametro, "valorparametro");
                                                            oRepParam.SaveAll();
                                                            // The in-memory value updated here is
                                                            // ParametroSistema.UltimaNSUImportadaZENRIVIK, while
                                                            // the database row written above is the
                                                            // cancelled-CTe parameter.
                                                            ParametroSistema.UltimaNSUImportadaZENRIVIK = xmlCanc.NSU;
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_CTeCancelado", pContexto: xmlCanc.NSU, pChaveAcesso: xmlCanc.CHV_CTE, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_CTeCancelado", pContexto: xmlCanc.NSU, pChaveAcesso: xmlCanc.CHV_CTE, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                string msg = String.Format("Código retorno webservice CTe Cancelado: {0}; Mensagem: {1}", oRetDocSubCanc.Control.Cod, oRetDocSubCanc.Control.xDesc);
                                plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_CTeCancelado", msg);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Request-level failures such as serialization, the web call or persisting the
                // return are logged with pGravarEvento set, unlike the per-item errors.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_CTeCancelado", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// For every integration record flagged with downloadxmlnfe = 1, it finds the stored CTe
        /// with the same key and hands that document to DownloadNFeCTe.
        /// </summary>
        public void ProcessarIntegracaoZENRIVIK_DownloadNFe(Transacao pTransacao, LogIncluir plog)
        {
            using (var repXmlIntZENRIVIKDownload = new xmlintegracaovblogRepositorio(pTransacao.getContext()))
            {
                try
                {
                    // ToList runs the query to completion before the loop opens more repositories
                    // on the same context.
                    foreach (var xmlIntZENRIVIK in repXmlIntZENRIVIKDownload.Get(x => x.downloadxmlnfe == 1).ToList())
                    {
                        using (var repXmlDocEleRecebidos = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                        {
                            // Unlike the cancellation lookup, this one also requires the document
                            // type to be CTe.
                            var xmlDocEle = repXmlDocEleRecebidos.Get(x => x.tipodocumento == (int)enuTipoDocumentoEletronico.CTe && x.chaveacesso == xmlIntZENRIVIK.chaveacessocte).FirstOrDefault();

                            if (xmlDocEle != null)
                            {
                                DownloadNFeCTe(xmlDocEle, pTransacao, plog);
                            }
                            else
                            {
                                string msg = String.Format("Chave de acesso: {0}, não encontrada.", xmlIntZENRIVIK.chaveacessocte);
                                plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_DownloadNFe", msg, pChaveAcesso: xmlIntZENRIVIK.chaveacessocte);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The catch sits outside the loop, so one exception stops all records still
                    // waiting in this run.
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_DownloadNFe", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                }
            }
        }

        /// <summary>
        /// Gathers integration records awaiting a ZENRIVIK return within a tolerance window and
        /// fetches each one's authorized CTe XML. It sends the XML in batches of 50 through
        /// UploadCTeSubcontratacao.
        /// </summary>
        private void ProcessarIntegracaoZENRIVIK_UploadCTe(Transacao pTransacao, LogIncluir plog)
        {
            using (var oRepDocsParaEnvio = new xmlintegracaovblogRepositorio(pTransacao.getContext()))
            {
                try
                {
                    // With a tolerance of 3 and a run at 10:00, only records included at or after
                    // 10:00 three days earlier qualify; the time of day is kept, not truncated.
                    DateTime dDataFiltro = DateTime.Now.AddDays(-this.ParametroSistema.DiaAnteriorToleranciaUploadCTe);
                    
                    List<LstUploadCTe> lstUploadCTe = new List<LstUploadCTe>();

                    foreach (var oDocParaEnvio in oRepDocsParaEnvio.Get(x => x.enviarctesubcontratacao == (int)SubcontratacaoZenrivik.AAguardarRetornoZenrivik && x.dtinc >= dDataFiltro).ToList())
                    {
                        using (var oRepConhecimento = new conhecimentoRepositorio(pTransacao.getContext()))
                        {
                            // The subcontracting lookup starts from the integration key. The CTe
                            // it returns may carry a different key, so both keys are kept in the
                            // upload item.
                            var rConhecimento = oRepConhecimento.BuscarCTeSubContratacao(oDocParaEnvio.chaveacessocte);

                            if (rConhecimento != null)
                            {
                                try
                                {
                                    // Only the first row of the export result is used; a null row
                                    // is logged as a warning below and the record is skipped.
                                    var lstXmlExportacao = new fnc_documentoeletronico_exportarxmlFuncao(pTransacao.getContext()).Executar((int)enuTipoDocumentoEletronico.CTe, rConhecimento.chaveacessocte, 1, 0, "PROC").FirstOrDefault();

                                    if (lstXmlExportacao != null)
                                    {
                                        LstUploadCTe oUpload = new LstUploadCTe() { chaveacessoCTeIntegracao = oDocParaEnvio.chaveacessocte, chaveacessoCTe = rConhecimento.chaveacessocte, conteudoxml = lstXmlExportacao.conteudoxml };
                                        lstUploadCTe.Add(oUpload);
                                    }
                                    else
                                    {
                                        string msg = String.Format("Chave de acesso: {0}, não foi possível obter o xml de autorização.", rConhecimento.chaveacessocte);
                                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_UploadCTe", msg, pChaveAcesso: oDocParaEnvio.chaveacessocte);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure while exporting one CTe is logged against the
                                    // integration key, and the loop continues with the next
                                    // record.
                                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_UploadCTe", pChaveAcesso: oDocParaEnvio.chaveacessocte, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                                }
                            }
                            else
                            {
                                string msg = String.Format("Chave de acesso: {0}, não encontrada.", oDocParaEnvio.chaveacessocte);
                                plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_UploadCTe", msg, pChaveAcesso: oDocParaEnvio.chaveacessocte);
                            }

                            // Each iteration adds at most one item, so the count reaches exactly
                            // 50 before the flush. With 120 eligible records, batches of 50 and 50
                            // are sent here and the last 20 after the loop.
                            if (lstUploadCTe.Count() == 50)
                            {
                                this.UploadCTeSubcontratacao(lstUploadCTe, pTransacao, plog);
                                // A new list is created instead of calling Clear, so the list
                                // passed to the upload is never modified afterwards.
                                lstUploadCTe = new List<LstUploadCTe>();
                            }
                        }
                    }

                    // Sends the leftover partial batch. If the outer catch fires first, items
                    // already collected but not yet flushed are not sent.
                    if (lstUploadCTe.Count() > 0)
                    {
                        this.UploadCTeSubcontratacao(lstUploadCTe, pTransacao, plog);
                    }
                }
                catch (Exception ex)
                {
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK_UploadCTe", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                }
            }
        }

        /// <summary>
        /// Builds the NSU-driven query body with tpRet 1. The flag chooses which NSU parameter is
        /// read: the cancelled-CTe one or the general one.
        /// </summary>
        private string GerarRequisicaoEnvDocSub(Transacao pTransacao, LogIncluir plog, bool bCancelado = false)
        {
            var oEnvDocSub = new envDocSub();
            oEnvDocSub.versao = "1.00";
            oEnvDocSub.Autentic = new Autentic();
            oEnvDocSub.Autentic.xCNPJ = ParametroSistema.AutenticacaoUsuarioZENRIVIK;
            oEnvDocSub.Autentic.xToken = ParametroSistema.AutenticacaoTokenZENRIVIK;
            oEnvDocSub.Control = new Control();
            oEnvDocSub.Control.tpRet = 1;
            
            if (bCancelado)
            {
                using (var oRepParam = new gerenciamentoservico_parametroRepositorio(pTransacao.getContext()))
                {
                    // The parameter row is expected to exist; the code reads valorparametro from
                    // the Find result without a null check.
                    var oParametro = oRepParam.Find((int)enuParametro.AIE_Empresa, enuParametroSub.UltimaNSUImportadaZENRIVIK_CTeCancelado.ToString());

                    if (string.IsNullOrEmpty(oParametro.valorparametro))
                    {
                        // An empty stored value is sent as "0", which requests from the start of
                        // the sequence.
                        oEnvDocSub.Control.NSU = "0";
                    }
                    else
                    {
                        oEnvDocSub.Control.NSU = oParametro.valorparametro;
                    }
                }
            }
            else
            {
                using (var oRepParam = new gerenciamentoservico_parametroRepositorio(pTransacao.getContext()))
                {
                    var oParametro = oRepParam.Find((int)enuParametro.AIE_Empresa, enuParametroSub.UltimaNSUImportadaZENRIVIK.ToString());

                    if (string.IsNullOrEmpty(oParametro.valorparametro))
                    {
                        oEnvDocSub.Control.NSU = "0";
                    }
                    else
                    {
                        oEnvDocSub.Control.NSU = oParametro.valorparametro;
                    }
                }
            }
            
            // The innermost replace removes the xsi and xsd namespace attributes. The next two
            // remove the declaration in two pieces: the text up to "encoding=", then the "utf-8"
            // value with the closing "?>". The result is the bare root element.
            string xml = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(oEnvDocSub.Serialize().InnerXml, @"(xmlns:xsi|xmlns:xsd)=""http://www.w3.org/2001/(XMLSchema-instance|XMLSchema)""", ""), @"<\?xml version=""1.0"" encoding=", ""), @"""utf-8""\?>", "");

            return xml;
        }

        /// <summary>
        /// Builds a single-document request for one NFe key with tpRet 0 and no NSU. The same
        /// namespace and declaration stripping is applied as in the other builders.
        /// </summary>
        private string GerarRequisicaoEnvDocSubNFe(string pChaveAcessoNFe)
        {
            var oEnvDocSubNFe = new envDocSubNFe();
            oEnvDocSubNFe.versao = "1.00";
            oEnvDocSubNFe.Autentic = new Autentic();
            oEnvDocSubNFe.Autentic.xCNPJ = ParametroSistema.AutenticacaoUsuarioZENRIVIK;
            oEnvDocSubNFe.Autentic.xToken = ParametroSistema.AutenticacaoTokenZENRIVIK;
            oEnvDocSubNFe.Control = new ControlNFe();
            oEnvDocSubNFe.Control.tpRet = 0;
            oEnvDocSubNFe.Control.chaveNFe = pChaveAcessoNFe;

            string xml = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(oEnvDocSubNFe.Serialize().InnerXml, @"(xmlns:xsi|xmlns:xsd)=""http://www.w3.org/2001/(XMLSchema-instance|XMLSchema)""", ""), @"<\?xml version=""1.0"" encoding=", ""), @"""utf-8""\?>", "");

            return xml;
        }

        /// <summary>
        /// Builds the upload body, with one grupoDoc per list item holding that CTe's XML as a
        /// parsed document. List order is kept and there is no size limit beyond what the caller's
        /// batching gives.
        /// </summary>
        private string GerarRequisicaoEnvDocSubUploadCTe(List<LstUploadCTe> pUploadCTe)
        {
            var oEnvRecepDocSUp = new recepDocSub();
            oEnvRecepDocSUp.versao = "1.00";
            oEnvRecepDocSUp.Autentic = new Autentic();
            oEnvRecepDocSUp.Autentic.xCNPJ = ParametroSistema.AutenticacaoUsuarioZENRIVIK;
            oEnvRecepDocSUp.Autentic.xToken = ParametroSistema.AutenticacaoTokenZENRIVIK;
            oEnvRecepDocSUp.Control = new ControlUpLoadCTe();
            oEnvRecepDocSUp.Control.grupoDoc = new List<grupoDoc>();

            foreach (LstUploadCTe octe in pUploadCTe)
            {
                grupoDoc oGrpDoc = new grupoDoc();
                oGrpDoc.xXMLCTe = new System.Xml.XmlDocument();
                // LoadXml throws on malformed content, and the exception leaves this method, so
                // one bad XML stops the whole batch's request from being built.
                oGrpDoc.xXMLCTe.LoadXml(octe.conteudoxml);
                oEnvRecepDocSUp.Control.grupoDoc.Add(oGrpDoc);
            }

            // The embedded CTe documents are serialized together with the envelope, so the same
            // namespace and declaration stripping runs over their text too.
            string xml = System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(System.Text.RegularExpressions.Regex.Replace(oEnvRecepDocSUp.Serialize().InnerXml, @"(xmlns:xsi|xmlns:xsd)=""http://www.w3.org/2001/(XMLSchema-instance|XMLSchema)""", ""), @"<\?xml version=""1.0"" encoding=", ""), @"""utf-8""\?>", "");

            return xml;
        }
    }
}
