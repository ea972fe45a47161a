/*
 * Sends stored electronic-document events and cancellations to SOAP web services whose base
 * address is cUrlWebService, then records the outcome in the logs and the database.
 * processarEventoRegistrado handles one stored event. It calls processarEventoDocumentoEletronico,
 * which sends the event's lot, rereads the event row to judge the result, and on failure raises
 * the lot's transmission-attempt counter. After a success for document type 141, it flags the
 * linked recipient manifestation for XML download if no XML with that access key is stored yet.
 * The two cancellation methods each call one service operation and turn its reply into a
 * RetornoProcedimento. No catch block rethrows, so failures show up only in erro, mensagem and the
 * logs.
 */
namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    using Repositorio.DAL.Contexto;
    using System;
    using Repositorio.Entidades.Repositorios;
    using Repositorio.Services.Maintenance;
    using Repositorio.Util;
    using Repositorio.DAL.Repositorios;
    using System.Linq;
    using System.Configuration;
    using System.Diagnostics;
    using System.Text.RegularExpressions;
    using static Repositorio.Services.Maintenance.Enums;

    public partial class ProcessamentoDocumentoEletronico
    {
        /// <summary>
        /// Processa (transmite) um único evento de documento eletrônico.
        /// </summary>
        /// <param name="pEvento">DocumentoEletronicoEventoRegistrado</param>
        /// <param name="pEmpresa_configuracao">Empresa_configuracao</param>
        /// <param name="pTransacao">Transacao</param>
        /// <param name="plog">Crio log</param>
        /// <returns>RetornoProcedimento</returns>
        private RetornoProcedimento processarEventoDocumentoEletronico(documentoeletronicoeventoregistrado pEvento, empresa_configuracao pEmpresa_configuracao, Transacao pTransacao, LogIncluir plog)
        {
            // Sends the lot that holds pEvento and decides success from the event row read back
            // afterwards, not from the service's return value. Success means erro = false, set
            // only when that row's situacaoevento is 3. Every other outcome leaves erro true and
            // also raises the lot's attempt counter. The caller reads the explanation from
            // mensagem.
            RetornoProcedimento retorno = new RetornoProcedimento();
            string vMensagem = "";
            // The proxy is disposed when this block ends, before the attempt counter is updated
            // below, so the database work after the block does not hold the web-service object.
            using (WS.Drateviovirtual2.DrateVioVirtual2 ws = new WS.Drateviovirtual2.DrateVioVirtual2())
            {
                ws.Url = this.cUrlWebService + "DrateVio/EDIWS/DrateVioVirtual2.asmx";
                ws.Timeout = 10 * 60 * 1000; // 10 minutos
                // Starts pessimistic. Each early exit (no lot number, no access key, row not
                // found, exception) then counts as a failed transmission without extra code.
                retorno.erro = true;

                try
                {
                    // A lot number is required because the service call and the later lot lookup
                    // both identify the lot by it.
                    if (pEvento.numerolote != null)
                    {
                        // The access key is the service's first argument. Without it the call is
                        // skipped and only the message below is produced.
                        if (!string.IsNullOrEmpty(pEmpresa_configuracao.chaveacessowebservicedocumentoeletronico))
                        {
                            // The lot is addressed by group, company, issuing state, the fixed
                            // value 143 and the lot number. The same five values are used later to
                            // find the lot whose counter is raised, so they must stay in step.
                            WS.Drateviovirtual2.RetornoDrateVioVirtual2 ret = ws.EnviarLoteDocumentoEletronicoLote(pEmpresa_configuracao.chaveacessowebservicedocumentoeletronico, pEvento.grupodocumento, pEvento.empresadocumento, pEvento.ufemissordocumento, 143, Convert.ToInt32(pEvento.numerolote));
                            // This repository is built from the log's GravaLog rather than from
                            // pTransacao's context. The read-back therefore happens outside the
                            // transaction used for the lot update.
                            using (var repos = new documentoeletronicoeventoregistradoRepositorio(plog.GravaLog))
                            {
                                // The event is looked up again by its own sequencia. Any change in
                                // situacaoevento made during the call is seen here; pEvento itself
                                // is not reread.
                                documentoeletronicoeventoregistrado documentoeletronico = repos.Get(x => x.sequencia == pEvento.sequencia).ToList().FirstOrDefault();
                                if (documentoeletronico != null)
                                {
                                    // A status of 2 still counts as a failure here. It is reported
                                    // with the row's descriptive response text, while the fallback
                                    // branch reports ret.Mensagem instead.
                                    if (documentoeletronico.situacaoevento == 3) // Processado com sucesso.
                                    {
                                        retorno.erro = false;
                                        vMensagem = "Evento processado com sucesso.";
                                    }
                                    else if (documentoeletronico.situacaoevento == 2) //	Processado parcialmente, possui avisos(Ex.Processado com exceção).
                                    {
                                        vMensagem = string.Format("Retorno do EDIWS método \"EnviarLoteDocumentoEletronicoLote\" paramêtros({0},{1},{2},{3}, 143, {4}): ", "***", pEvento.grupodocumento, pEvento.empresadocumento, pEvento.ufemissordocumento, Convert.ToInt32(pEvento.numerolote)) + Environment.NewLine + documentoeletronico.descricaostatusresposta;
                                    }
                                    else
                                    {
                                        // This branch covers any status other than 3 or 2,
                                        // including 0 or any unlisted value. The service's own
                                        // message is used here because the stored response text
                                        // may not explain it.
                                        vMensagem = string.Format("Retorno do EDIWS método \"EnviarLoteDocumentoEletronicoLote\" paramêtros({0},{1},{2},{3}, 143, {4}): ", "***", pEvento.grupodocumento, pEvento.empresadocumento, pEvento.ufemissordocumento, Convert.ToInt32(pEvento.numerolote)) + Environment.NewLine + ret.Mensagem;
                                    }
                                }
                                else
                                {
                                    // This message reports numerosequenciadocumento, although the
                                    // lookup above used sequencia.
                                    vMensagem = string.Format("Evento de sequência: {0}, não foi encontrada.", pEvento.numerosequenciadocumento);
                                }
                            }
                        }
                        else
                        {
                            // Reached when the key is null or "". Nothing is sent, and erro stays
                            // true, so the lot counter is still raised below.
                            vMensagem = string.Format("Campo \"empresa_configuracao.chaveacessowebservicedocumentoeletronico\" não está preenchido grupo: {0}, empresa: {1}.", pEvento.grupodocumento, pEvento.empresadocumento);
                        }
                    }
                    else
                    {
                        // With no lot number nothing is sent, yet erro stays true, so the counter
                        // update below still runs.
                        vMensagem = string.Format("DocumentoEletronicoEventoRegistrado sem número de lote, sequencia: {0} ", pEvento.sequencia);
                    }
                }
                catch (Exception ex)
                {
                    // The message shown to the caller holds only the URL. The exception details go
                    // to the log call below instead.
                    vMensagem = string.Format("Url WebService: {0},", ws.Url);
                    plog.GravarLog(enuTipoLog.Error
                                   , this.ToString() + ".processarEventoDocumentoEletronico"
                                   , vMensagem
                                   , pTipoDocumento: 143
                                   , pNumeroSequencia: pEvento.numerosequenciadocumento
                                   , ex: ex
                                   , pEventoWindowsLog: EventoWindowsLog
                                   , pEventoWindowsFonte: EventoWindowsFonte);
                }
            }
            // Every failure, including an exception, is counted as one more transmission attempt
            // on the lot.
            if (retorno.erro)
            {
                try
                {
                    using (documentoeletronicoloteRepositorio repos = new documentoeletronicoloteRepositorio(pTransacao.getContext()))
                    {
                        documentoeletronicolote documentoeletronicolote = repos.Find(pEvento.grupodocumento, pEvento.empresadocumento, pEvento.ufemissordocumento, 143, Convert.ToInt32(pEvento.numerolote));
                        if (documentoeletronicolote != null)
                        {
                            // The counter is read and written in memory. Example: a stored value
                            // of 2 becomes 3 and is saved.
                            documentoeletronicolote.qtdtentativatransmissao += 1;
                            // Only the qtdtentativatransmissao column is named for update, so
                            // other columns of the lot keep their stored values.
                            repos.Atualizar(documentoeletronicolote, new string[] { "qtdtentativatransmissao" });
                            repos.SaveAll();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error while updating the counter is logged but does not change retorno.
                    // The caller still gets the message from the send attempt.
                    plog.GravarLog(enuTipoLog.Error
                                   , this.ToString() + ".processarEventoDocumentoEletronico"
                                   , pTipoDocumento: 143
                                   , pNumeroSequencia: pEvento.numerosequenciadocumento
                                   , ex: ex
                                   , pEventoWindowsLog: EventoWindowsLog
                                   , pEventoWindowsFonte: EventoWindowsFonte);
                }
            }
            // The message is copied to the result once, after both phases. A counter-update
            // failure never replaces it.
            retorno.mensagem = vMensagem;
            return retorno;
        }


        /// <summary>
        /// Processa um único evento já registrado.
        /// </summary>
        /// <param name="pEvento">DocumentoEletronicoEventoRegistrado</param>
        /// <param name="empresa_configuracao">Empresa_configuracao</param>
        /// <param name="pTransacao">Transacao</param>
        /// <param name="plog">Crio log</param>
        private void processarEventoRegistrado(documentoeletronicoeventoregistrado pEvento, empresa_configuracao empresa_configuracao, Transacao pTransacao, LogIncluir plog)
        {
            // Handles one stored event: it runs the transmission, then, only for type 141 and only
            // on success, prepares the manifestation's XML download. Returns nothing, so callers
            // learn of problems only through the log.
            string vMensagem = "";
            try
            {
                // Runs the send. Its result alone decides whether the follow-up below runs.
                RetornoProcedimento retorno = processarEventoDocumentoEletronico(pEvento, empresa_configuracao, pTransacao, plog);
                // On failure, the message from the send step becomes a Warning entry that carries
                // the event's full document key: type, group, company, branch, unit and sequence.
                if (retorno.erro)
                {
                    vMensagem = retorno.mensagem;
                    plog.GravarLog(enuTipoLog.Warning
                                   , this.ToString() + ".processarEventoRegistrado"
                                   , vMensagem
                                   , pTipoDocumento: pEvento.tipodocumento
                                   , pGrupo: pEvento.grupodocumento
                                   , pEmpresa: pEvento.empresadocumento
                                   , pFilial: pEvento.filialdocumento
                                   , pUnidade: pEvento.unidadedocumento
                                   , pNumeroSequencia: pEvento.numerosequenciadocumento);
                }
                else
                {
                    // The follow-up applies only to type 141. For any other type, a successful
                    // send ends here with nothing logged.
                    if (pEvento.tipodocumento == 141)
                    {
                        using (manifestacaodestinatarioRepositorio repManifestacaodestinatario = new manifestacaodestinatarioRepositorio(pTransacao.getContext()))
                        {
                            // The manifestation is found by matching its sequencia to the event's
                            // numerosequenciadocumento. If several match, the first is used.
                            manifestacaodestinatario MDe = repManifestacaodestinatario.Get(x => x.sequencia == pEvento.numerosequenciadocumento).ToList().FirstOrDefault();
                            if (MDe != null)
                            {
                                using (xmldocumentoeletronicoRepositorio repXMLDocumentoEletronico = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                                {
                                    // Checks whether an XML for the manifestation's access key is
                                    // already stored. If one exists, no download is requested.
                                    if (repXMLDocumentoEletronico.Get(x => x.chaveacesso == MDe.chaveacesso).ToList().FirstOrDefault() == null)
                                    {
                                        // Sets the download flag to 1 and resets the attempt
                                        // counter to 0, so the download starts with a fresh count
                                        // after each successful event.
                                        MDe.efetuadordownloadxml = 1;
                                        MDe.qtdtentativadownloadxml = 0;
                                        // Only these two columns are sent for update, and the save
                                        // is immediate within the transaction's context.
                                        repManifestacaodestinatario.Atualizar(MDe, new string[] { "efetuadordownloadxml", "qtdtentativadownloadxml" });
                                        repManifestacaodestinatario.SaveAll();
                                    }
                                    else
                                    {
                                        // An existing XML is not an error, so it is logged at
                                        // Debug level only.
                                        vMensagem = string.Format("Chave de acesso: {0}, já está disponível para grupo: {1}, empresa: {2}.", MDe.chaveacesso, MDe.grupo, MDe.empresa);
                                        plog.GravarLog(enuTipoLog.Debug
                                                       , this.ToString() + ".processarEventoRegistrado"
                                                       , vMensagem
                                                       , pTipoDocumento: 141
                                                       , pGrupo: pEvento.grupodocumento
                                                       , pEmpresa: pEvento.empresadocumento
                                                       , pFilial: pEvento.filialdocumento
                                                       , pUnidade: pEvento.unidadedocumento
                                                       , pNumeroSequencia: pEvento.numerosequenciadocumento);
                                    }
                                }
                            }
                            else
                            {
                                // A successful event with no matching manifestation is logged as a
                                // Warning. Nothing is changed in the database.
                                vMensagem = string.Format("Manifestação destinatário de sequência: {0}, não foi encontrada.", pEvento.numerosequenciadocumento);
                                plog.GravarLog(enuTipoLog.Warning
                                               , this.ToString() + ".processarEventoRegistrado"
                                               , vMensagem
                                               , pTipoDocumento: 141
                                               , pGrupo: pEvento.grupodocumento
                                               , pEmpresa: pEvento.empresadocumento
                                               , pFilial: pEvento.filialdocumento
                                               , pUnidade: pEvento.unidadedocumento
                                               , pNumeroSequencia: pEvento.numerosequenciadocumento);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception from the send or the follow-up is logged with the event's key,
                // including to the Windows event log, and then swallowed.
                plog.GravarLog(enuTipoLog.Error
                               , this.ToString() + ".processarEventoRegistrado"
                               , pTipoDocumento: pEvento.tipodocumento
                               , pGrupo: pEvento.grupodocumento
                               , pEmpresa: pEvento.empresadocumento
                               , pFilial: pEvento.filialdocumento
                               , pUnidade: pEvento.unidadedocumento
                               , pNumeroSequencia: pEvento.numerosequenciadocumento
                               , ex: ex
                               , pEventoWindowsLog: EventoWindowsLog
                               , pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Asks the DrateVioVirtual2 service to cancel one electronic document named by type,
        /// group, company, branch, unit, issuer id, number prefix (pDiferenciadorNumero), series
        /// and number, with user and reason. Returns erro = false only when the service reports
        /// CodigoRetorno true.
        /// </summary>
        private RetornoProcedimento processarCancelamentoDocumentoEletronico(empresa_configuracao empresa_configuracao, int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, int pUnidade, string pCnpjCpfCodigoEmissor, int pDiferenciadorNumero, int pSerie, int pNumero, int pCodigoUsuario, string pJustificativa, Transacao pTransacao, LogIncluir plog)
        {
            RetornoProcedimento retorno = new RetornoProcedimento();
            string vMensagem = "";
            // Starts as a failure, so a missing key or an exception returns erro = true without
            // setting it again.
            retorno.erro = true;

            // Built outside the try so the finally block can dispose it and the catch can read its
            // Url. That works only if construction itself succeeds.
            WS.Drateviovirtual2.DrateVioVirtual2 wsDrateVioVirt2 = new WS.Drateviovirtual2.DrateVioVirtual2();
            wsDrateVioVirt2.Url = this.cUrlWebService + "DrateVio/EDIWS/DrateVioVirtual2.asmx";
            wsDrateVioVirt2.Timeout = 10 * 60 * 1000; // 10 minutos
            try
            {
                // A null or empty key stops the request before any network call.
                if (!string.IsNullOrEmpty(empresa_configuracao.chaveacessowebservicedocumentoeletronico))
                {
                    // The access key is passed only to the service. Every log text below masks it
                    // with "***".
                    WS.Drateviovirtual2.RetornoDrateVioVirtual2Simples retSimples = wsDrateVioVirt2.CancelamentoDocumentoEletronico(empresa_configuracao.chaveacessowebservicedocumentoeletronico, pTipoDocumento, pGrupo, pEmpresa, pFilial, pUnidade, pCnpjCpfCodigoEmissor, pDiferenciadorNumero, pSerie, pNumero, pCodigoUsuario, pJustificativa);
                    // CodigoRetorno false means the service refused or failed the cancellation.
                    // That case is logged as Warning and erro stays true.
                    if (!retSimples.CodigoRetorno)
                    {
                        // The message lists all twelve call parameters, with the key masked,
                        // followed by the service's DescricaoRetorno. The success branch builds
                        // the same text, so only erro and the log level differ.
                        vMensagem = string.Format("Retorno do EDIWS método \"CancelamentoDocumentoEletronico\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}): ", "***", pTipoDocumento, pGrupo, pEmpresa, pFilial, pUnidade, pCnpjCpfCodigoEmissor, pDiferenciadorNumero, pSerie, pNumero, pCodigoUsuario, pJustificativa) + Environment.NewLine + retSimples.DescricaoRetorno;
                        retorno.mensagem = vMensagem;
                        plog.GravarLog(enuTipoLog.Warning
                                       , this.ToString() + ".processarCancelamentoDocumentoEletronico"
                                       , vMensagem
                                       , pTipoDocumento: pTipoDocumento
                                       , pGrupo: pGrupo
                                       , pEmpresa: pEmpresa
                                       , pFilial: pFilial
                                       , pUnidade: pUnidade
                                       , pDiferenciadorNumero: pDiferenciadorNumero
                                       , pSerie: pSerie
                                       , pNumeroSequencia: pNumero
                                       , pCnpjCpfCodigoEmissor: pCnpjCpfCodigoEmissor);
                    }
                    else
                    {
                        vMensagem = string.Format("Retorno do EDIWS método \"CancelamentoDocumentoEletronico\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11}): ", "***", pTipoDocumento, pGrupo, pEmpresa, pFilial, pUnidade, pCnpjCpfCodigoEmissor, pDiferenciadorNumero, pSerie, pNumero, pCodigoUsuario, pJustificativa) + Environment.NewLine + retSimples.DescricaoRetorno;
                        retorno.mensagem = vMensagem;
                        // The only place in this method where erro becomes false.
                        retorno.erro = false;
                        // A successful cancellation is logged at Debug level, with the full
                        // document key for tracing.
                        plog.GravarLog(enuTipoLog.Debug
                                       , this.ToString() + ".processarCancelamentoDocumentoEletronico"
                                       , vMensagem
                                       , pTipoDocumento: pTipoDocumento
                                       , pGrupo: pGrupo
                                       , pEmpresa: pEmpresa
                                       , pFilial: pFilial
                                       , pUnidade: pUnidade
                                       , pDiferenciadorNumero: pDiferenciadorNumero
                                       , pSerie: pSerie
                                       , pNumeroSequencia: pNumero
                                       , pCnpjCpfCodigoEmissor: pCnpjCpfCodigoEmissor);
                    }
                }
                else
                {
                    vMensagem = string.Format("Campo \"empresa_configuracao.chaveacessowebservicedocumentoeletronico\" não está preenchido grupo: {0}, empresa: {1}.", pGrupo, pEmpresa);
                    retorno.mensagem = vMensagem;
                    plog.GravarLog(enuTipoLog.Warning
                                   , this.ToString() + ".processarCancelamentoDocumentoEletronico"
                                   , vMensagem
                                   , pTipoDocumento: pTipoDocumento
                                   , pGrupo: pGrupo
                                   , pEmpresa: pEmpresa
                                   , pFilial: pFilial
                                   , pUnidade: pUnidade
                                   , pDiferenciadorNumero: pDiferenciadorNumero
                                   , pSerie: pSerie
                                   , pNumeroSequencia: pNumero
                                   , pCnpjCpfCodigoEmissor: pCnpjCpfCodigoEmissor);
                }
            }
            catch (Exception ex)
            {
                // Each exception part is turned into "" when null, so the concatenations below
                // always produce text.
                string Message = ex.Message == null ? "" : ex.Message;
                string InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                // Masks credentials before the connection string is written to the event log. The
                // case-insensitive pattern replaces anything after password= or pwd= up to the
                // next semicolon. For example, "Server=s;Password=abc;Database=d" becomes
                // "Server=s;Password=***;Database=d".
                string Connection = Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString, @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");
                string cUrlWebServicecompleta = wsDrateVioVirt2.Url;
                // The Windows event entry is the only output that includes the masked connection
                // string, along with message, inner exception, stack trace and URL.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, "Message: " + Message + ";\r\n InnerException: " + InnerException + ";\r\n StackTrace: " + StackTrace + ";\r\n Conexao: " + Connection + ";\r\n Url WebService: " + cUrlWebServicecompleta, EventLogEntryType.Error, null);
                // The text returned to the caller leaves out the connection string but keeps the
                // stack trace and the URL.
                vMensagem = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}" + Environment.NewLine + " Url WebService: {3}.", Message, InnerException, StackTrace, cUrlWebServicecompleta);
                retorno.mensagem = vMensagem;
                plog.GravarLog(enuTipoLog.Error
                               , this.ToString() + ".processarCancelamentoDocumentoEletronico"
                               , pTipoDocumento: pTipoDocumento
                               , pGrupo: pGrupo
                               , pEmpresa: pEmpresa
                               , pFilial: pFilial
                               , pUnidade: pUnidade
                               , pDiferenciadorNumero: pDiferenciadorNumero
                               , pSerie: pSerie
                               , pNumeroSequencia: pNumero
                               , pCnpjCpfCodigoEmissor: pCnpjCpfCodigoEmissor
                               , ex: ex
                               , pEventoWindowsLog: EventoWindowsLog
                               , pEventoWindowsFonte: EventoWindowsFonte);
            }
            finally
            {
                // Runs on every path, so the proxy is disposed whether the call succeeded, was
                // refused or threw.
                wsDrateVioVirt2.Dispose();
            }
            return retorno;
        }

        /// <summary>
        /// Cancels one service invoice (NFSe) through the NFSe service, using group, company,
        /// branch, unit, number prefix, series and number. Logs always use document type 10. The
        /// company's web-service access key must be set, but it is not passed to Cancelar.
        /// </summary>
        private RetornoProcedimento processarCancelamentoNFSe(empresa_configuracao empresa_configuracao, int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero, int pCodigoUsuario, string pJustificativa, Transacao pTransacao, LogIncluir plog)
        {
            RetornoProcedimento retorno = new RetornoProcedimento();
            string vMensagem = "";
            // As in the other cancellation, a failure is assumed until a reply proves otherwise.
            retorno.erro = true;

            // Declared outside the try so the finally block can dispose it and the catch can
            // include its URL in the reports.
            WS.NFSe.NFSe wsNfse = new WS.NFSe.NFSe();
            wsNfse.Url = this.cUrlWebService + "DrateVio/EDIWS/NFSe.asmx";
            wsNfse.Timeout = 10 * 60 * 1000; // 10 minutos
            try
            {
                // This check only gates the call. Cancelar's arguments do not include the key.
                if (!string.IsNullOrEmpty(empresa_configuracao.chaveacessowebservicedocumentoeletronico))
                {
                    // The argument order differs from the format strings below: the reason comes
                    // before the user code here, and the messages list them in that same order.
                    WS.NFSe.RetornoNFSe retNFSe = wsNfse.Cancelar(pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero, pJustificativa, pCodigoUsuario);
                    // Only SituacaoProcessamento.Item2 is treated as a failure. Any other status
                    // value counts as a successful cancellation.
                    if (retNFSe.SituacaoProcessamento == WS.NFSe.SituacaoProcessamento.Item2)
                    {
                        // Unlike the document cancellation, no key is written into this message,
                        // so there is no "***" placeholder. Its nine placeholders match the nine
                        // Cancelar arguments.
                        vMensagem = string.Format("Retorno do EDIWS método \"NFSE.Cancelar\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8}): ", pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero, pJustificativa, pCodigoUsuario) + Environment.NewLine + retNFSe.Mensagem;
                        retorno.mensagem = vMensagem;
                        plog.GravarLog(enuTipoLog.Warning
                                       , this.ToString() + ".processarCancelamentoNFSe"
                                       , vMensagem
                                       , pTipoDocumento: 10
                                       , pGrupo: pGrupo
                                       , pEmpresa: pEmpresa
                                       , pFilial: pFilial
                                       , pUnidade: pUnidade
                                       , pDiferenciadorNumero: pDiferenciadorNumero
                                       , pSerie: pSerie
                                       , pNumeroSequencia: pNumero);
                    }
                    else
                    {
                        vMensagem = string.Format("Retorno do EDIWS método \"NFSE.Cancelar\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8}): ", pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero, pJustificativa, pCodigoUsuario) + Environment.NewLine + retNFSe.Mensagem;
                        retorno.mensagem = vMensagem;
                        // The only assignment that makes this method report success.
                        retorno.erro = false;
                        plog.GravarLog(enuTipoLog.Debug
                                       , this.ToString() + ".processarCancelamentoNFSe"
                                       , vMensagem
                                       , pTipoDocumento: 10
                                       , pGrupo: pGrupo
                                       , pEmpresa: pEmpresa
                                       , pFilial: pFilial
                                       , pUnidade: pUnidade
                                       , pDiferenciadorNumero: pDiferenciadorNumero
                                       , pSerie: pSerie
                                       , pNumeroSequencia: pNumero);
                    }
                }
                else
                {
                    // A missing key returns erro = true with this text, and the NFSe service is
                    // never contacted.
                    vMensagem = string.Format("Campo \"empresa_configuracao.chaveacessowebservicedocumentoeletronico\" não está preenchido grupo: {0}, empresa: {1}.", pGrupo, pEmpresa);
                    retorno.mensagem = vMensagem;
                    plog.GravarLog(enuTipoLog.Warning
                                   , this.ToString() + ".processarCancelamentoNFSe"
                                   , vMensagem
                                   , pTipoDocumento: 10
                                   , pGrupo: pGrupo
                                   , pEmpresa: pEmpresa
                                   , pFilial: pFilial
                                   , pUnidade: pUnidade
                                   , pDiferenciadorNumero: pDiferenciadorNumero
                                   , pSerie: pSerie
                                   , pNumeroSequencia: pNumero);
                }
            }
            catch (Exception ex)
            {
                string Message = ex.Message == null ? "" : ex.Message;
                string InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                string Connection = Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString, @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");
                string cUrlWebServicecompleta = wsNfse.Url;
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, "Message: " + Message + ";\r\n InnerException: " + InnerException + ";\r\n StackTrace: " + StackTrace + ";\r\n Conexao: " + Connection + ";\r\n Url WebService: " + cUrlWebServicecompleta, EventLogEntryType.Error, null);
                // The caller gets the exception details and URL but not the connection string.
                // That string appears only in the Windows event entry.
                vMensagem = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}" + Environment.NewLine + " Url WebService: {3}.", Message, InnerException, StackTrace, cUrlWebServicecompleta);
                retorno.mensagem = vMensagem;
                plog.GravarLog(enuTipoLog.Error
                               , this.ToString() + ".processarCancelamentoNFSe"
                               , pTipoDocumento: 10
                               , pGrupo: pGrupo
                               , pEmpresa: pEmpresa
                               , pFilial: pFilial
                               , pUnidade: pUnidade
                               , pDiferenciadorNumero: pDiferenciadorNumero
                               , pSerie: pSerie
                               , pNumeroSequencia: pNumero
                               , ex: ex
                               , pEventoWindowsLog: EventoWindowsLog
                               , pEventoWindowsFonte: EventoWindowsFonte);
            }
            finally
            {
                // Disposing here covers the success, refusal, missing-key and exception paths
                // alike.
                wsNfse.Dispose();
            }
            // Returned after the finally block runs. mensagem is set on every path, so callers
            // always have text to show.
            return retorno;
        }

    }
}
