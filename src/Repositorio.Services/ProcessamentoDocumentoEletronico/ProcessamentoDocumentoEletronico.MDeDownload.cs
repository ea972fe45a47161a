/*
 * Makes sure the XML of each recipient manifestation (MDe) event is stored, and runs the NFSe
 * worker threads. For each event it looks up the manifestation by sequence number. If the XML is
 * already stored under the same access key, it marks the manifestation as done. Otherwise it asks
 * the DrateVioVirtual2 web service to download the document and counts the attempt. The
 * class-level lists ControleExecucaoThreadMDe and ControleExecucaoThreadNFSe track running worker
 * threads, and the bNonStop flag is shared by the NFSe polling loop and the MDe cleanup. While
 * bNonStop is true, live threads are left running; once it is false, the loop stops and MDe
 * cleanup waits for threads to finish.
 */
namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    using Repositorio.DAL.Contexto;
    using Repositorio.DAL.Repositorios;
    using Repositorio.Entidades.Repositorios;
    using Repositorio.Services.Maintenance;
    using static Repositorio.Services.Maintenance.Enums;
    using Repositorio.Services.WS.Drateviovirtual2;
    using Repositorio.Util;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    public partial class ProcessamentoDocumentoEletronico
    {
        public void ProcessarNFe_EventoMDE_Download(int pGrupo, int pEmpresa, int pFilial, List<documentoeletronicoeventoregistrado> pMDe,
                                         Transacao pTransacao, LogIncluir plog)
        {
            string eTexto = "";

            try
            {
                empresa_configuracao config;
                // The repository is disposed right after the lookup; only the result is kept.
                using (empresa_configuracaoRepositorio empresa_configuracaorepositorio = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                {
                    config = empresa_configuracaorepositorio.Find(pGrupo, pEmpresa);
                }

                // A missing configuration stops the whole batch before any event is touched, and
                // it is logged as a warning rather than an error.
                if (config == null)
                {
                    eTexto = string.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", pGrupo, pEmpresa);
                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarNFe_EventoMDE", eTexto);
                    return;
                }

                foreach (var evento in pMDe)
                {
                    // The address is the class-level cUrlWebService prefix plus a fixed path; it
                    // is rebuilt for each event and reused in the error log below.
                    string cEnderecoWebService = cUrlWebService + "DrateVio/EDIWS/DrateVioVirtual2.asmx";
                    try
                    {
                        using (var ws = new DrateVioVirtual2())
                        {
                            ws.Url = cEnderecoWebService;

                            using (manifestacaodestinatarioRepositorio manifestacaodestinatariorepositorio = new manifestacaodestinatarioRepositorio(pTransacao.getContext()))
                            {
                                // ToList loads every manifestation with this sequence number, and
                                // FirstOrDefault keeps the first one returned, or null if there
                                // are none.
                                var MDe = manifestacaodestinatariorepositorio.Get(x => x.sequencia == evento.numerosequenciadocumento).ToList().FirstOrDefault();

                                if (MDe != null)
                                {
                                    using (xmldocumentoeletronicoRepositorio xmldocumentoeletronicorepositorio = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                                    {
                                        // The XML is matched by access key only, so any stored XML
                                        // with that key counts as already downloaded.
                                        var xmlde = xmldocumentoeletronicorepositorio.Get(x => x.chaveacesso == MDe.chaveacesso).ToList().FirstOrDefault();
                                        if (xmlde != null)
                                        {
                                            // The XML already exists, so no web service call is
                                            // made: mark it done, reset the attempt counter to 0,
                                            // and save both columns.
                                            MDe.efetuadordownloadxml = (int)enuStatusAutorizacao.Todos;
                                            MDe.qtdtentativadownloadxml = 0;
                                            manifestacaodestinatariorepositorio.Atualizar(MDe, "efetuadordownloadxml", "qtdtentativadownloadxml");
                                            manifestacaodestinatariorepositorio.SaveAll();

                                            eTexto = string.Format("Chave de acesso: {0}, já está disponível para grupo: {1}, empresa: {2}.", MDe.chaveacesso, MDe.grupo, MDe.empresa);
                                            plog.GravarLog(enuTipoLog.Debug, ToString() + ".ProcessarNFe_EventoMDE_Download", eTexto, pTipoDocumento: 141, pNumeroSequencia: evento.numerosequenciadocumento, pGrupo: evento.grupodocumento,
                                                                                                                    pEmpresa: evento.empresadocumento, pFilial: evento.filialdocumento, pUnidade: evento.unidadedocumento);
                                        }
                                        else
                                        {
                                            // The attempt is counted before the call. Each of the
                                            // two result branches below then saves the new
                                            // qtdtentativadownloadxml; for example, a stored 2
                                            // becomes 3 whether the download fails or succeeds.
                                            MDe.qtdtentativadownloadxml = MDe.qtdtentativadownloadxml + 1;

                                            RetornoDrateVioVirtual2Simples retornoDownload = ws.DownloadNFeDistribuicaoDFe(MDe.grupo, MDe.empresa, MDe.filial, MDe.chaveacesso);
                                            // CodigoRetorno false means the service reported a
                                            // failure. Only the attempt count is saved, and
                                            // DescricaoRetorno is appended to the warning text.
                                            if (!retornoDownload.CodigoRetorno)
                                            {
                                                manifestacaodestinatariorepositorio.Atualizar(MDe, "qtdtentativadownloadxml");
                                                manifestacaodestinatariorepositorio.SaveAll();

                                                eTexto = string.Format("Erro (Retorno do EDIWS método \"DownloadNFeDistribuicaoDFe\" paramêtros({0},{1},{2},{3})): ", MDe.grupo, MDe.empresa, MDe.filial, MDe.chaveacesso) + retornoDownload.DescricaoRetorno;
                                                plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarNFe_EventoMDE_Download", eTexto, pTipoDocumento: 141, pNumeroSequencia: evento.numerosequenciadocumento, pGrupo: evento.grupodocumento,
                                                                                                                pEmpresa: evento.empresadocumento, pFilial: evento.filialdocumento, pUnidade: evento.unidadedocumento);
                                            }
                                            else
                                            {
                                                // On success both the done flag and the incremented
                                                // attempt count are saved in one update.
                                                MDe.efetuadordownloadxml = (int)enuStatusAutorizacao.Todos;
                                                manifestacaodestinatariorepositorio.Atualizar(MDe, "efetuadordownloadxml", "qtdtentativadownloadxml");
                                                manifestacaodestinatariorepositorio.SaveAll();

                                                eTexto = string.Format("Efetuada consulta com sucesso, método \"DownloadNFeDistribuicaoDFe\" paramêtros({0},{1},{2},{3})): ", MDe.grupo, MDe.empresa, MDe.filial, MDe.chaveacesso) +
                                                                       retornoDownload.DescricaoRetorno;
                                                plog.GravarLog(enuTipoLog.Debug, ToString() + ".ProcessarNFe_EventoMDE_Download", eTexto, pTipoDocumento: 141, pNumeroSequencia: evento.numerosequenciadocumento, pGrupo: evento.grupodocumento,
                                                                                                                   pEmpresa: evento.empresadocumento, pFilial: evento.filialdocumento, pUnidade: evento.unidadedocumento);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // No manifestation matches this sequence number, so nothing is
                                    // updated and the event is only logged as a warning.
                                    eTexto = string.Format("Manifestação destinatário de sequência: {0}, não foi encontrada.", evento.numerosequenciadocumento);
                                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarNFe_EventoMDE_Download", eTexto, pTipoDocumento: 141, pNumeroSequencia: evento.numerosequenciadocumento, pGrupo: evento.grupodocumento,
                                                                                                                   pEmpresa: evento.empresadocumento, pFilial: evento.filialdocumento, pUnidade: evento.unidadedocumento);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This catches exceptions from the web service, the repositories or
                        // SaveAll for this event alone. The log records the URL used together with
                        // the exception.
                        eTexto = string.Format("Url WebService: {0}.", cEnderecoWebService);
                        plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarNFe_EventoMDE_Download", eTexto, pTipoDocumento: 141, pNumeroSequencia: evento.numerosequenciadocumento, pGrupo: evento.grupodocumento,
                                                                                                           pEmpresa: evento.empresadocumento, pFilial: evento.filialdocumento, pUnidade: evento.unidadedocumento,
                                                                                                           ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers the configuration lookup and anything thrown outside the
                // per-event handler.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarNFe_EventoMDE_Download", ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Clears the MDe thread list. The loop runs over a ToList copy so that Remove can change
        /// ControleExecucaoThreadMDe during iteration. Threads that have ended are removed and
        /// logged as "REMOVIDO". A live thread stays in the list while bNonStop is true; on
        /// shutdown the loop blocks on Join until that thread ends, then removes it.
        /// </summary>
        private void RemoveThreadListaMDe(LogIncluir plog)
        {
            try
            {
                foreach (ControleEmissao controleExecucaoThread in ControleExecucaoThreadMDe.ToList())
                {
                    if (!controleExecucaoThread.thrd.IsAlive)
                    {
                        // plog may be null when this is called during shutdown without a
                        // transaction, so logging is skipped then.
                        if (plog != null)
                        {
                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadMDe", controleExecucaoThread.processo, controleExecucaoThread.controle, pCnpjCpfCodigoEmissor: "REMOVIDO");
                        }
                        ControleExecucaoThreadMDe.Remove(controleExecucaoThread);
                    }
                    else
                    {
                        if (!bNonStop)
                        {
                            controleExecucaoThread.thrd.Join();
                            ControleExecucaoThreadMDe.Remove(controleExecucaoThread);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Without a log, an exception here is swallowed and the cleanup stops at the
                // failing entry.
                if (plog != null)
                {
                    plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThreadMDe", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                }
            }
        }

        /// <summary>
        /// Polling loop for service invoices. Each pass opens a new transaction and log, and starts
        /// one worker thread per grupo.empresa.filial key that has no thread running. It keeps
        /// going until bNonStop becomes false, or after a single pass when processarNFSe is off.
        /// </summary>
        private void ExecutarProcedimentoNFSe()
        {
            try
            {
                while (bNonStop)
                {
                    using (Transacao transacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                        transacao.SetProcedureLog(plog.GravaLog);

                        string cGefu = "";
                        // Finished threads are cleared before scheduling, so a key whose last run
                        // has ended can get a new thread in this same pass.
                        RemoveThreadListaNFSe(plog);
                        using (notafiscalservicoRepositorio notafiscalservicorepositorio = new notafiscalservicoRepositorio(transacao.getContext()))
                        {
                            // The cutoff date is DiaAnteriorProcessarDocumento days before now;
                            // for example, a value of 3 gives the current time minus 3 days.
                            DateTime dtAnterior = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);

                            List<notafiscalservico> lstNotaFiscalServico;
                            // Only invoices in the Incluir or RetornoNaoComprovadoEnvio status are
                            // fetched.
                            List<int> lstSituacaoNF = new List<int> { (int)enuStatusAutorizacao.Incluir, (int)enuStatusAutorizacao.RetornoNaoComprovadoEnvio };

                            // When the specific-inclusion-type setting is off, null is passed
                            // instead of ParametroSistema.TipoInclusaoNFSe.
                            if (ParametroSistema.processarSomenteTipoInclusaoEspecifica == true)
                            {
                                lstNotaFiscalServico = notafiscalservicorepositorio.BuscarNFSeTipoInclusao(ParametroSistema.TipoInclusaoNFSe, lstSituacaoNF, dtAnterior);
                            }
                            else
                            {
                                lstNotaFiscalServico = notafiscalservicorepositorio.BuscarNFSeTipoInclusao(null, lstSituacaoNF, dtAnterior);
                            }

                            if (lstNotaFiscalServico.Count() > 0)
                            {
                                // Invoices are grouped by grupo, empresa and filial; each group
                                // carries its own invoice sequence for its thread.
                                foreach (var item in lstNotaFiscalServico.GroupBy(x => new { x.grupo, x.empresa, x.filial })
                                                                         .Select(y => new { y.Key.grupo, y.Key.empresa, y.Key.filial, lstNotaFiscalServico = y }))
                                {
                                    // The control key joins the three numbers with dots; for
                                    // example, grupo 1, empresa 2 and filial 3 give "1.2.3".
                                    cGefu = string.Format("{0}.{1}.{2}", item.grupo, item.empresa, item.filial);
                                    // Only one thread runs per key. If a thread for this key is
                                    // still in the list, this group's invoices wait for a later
                                    // pass and are fetched again then.
                                    if (ControleExecucaoThreadNFSe.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                    {
                                        ControleEmissao controleExecucaoThread = new ControleEmissao();
                                        controleExecucaoThread.processo = "NFSE";
                                        controleExecucaoThread.controle = cGefu;
                                        controleExecucaoThread.dtexecucao = DateTime.Now;
                                        // The lambda captures this iteration's item, and ToList
                                        // gives the thread its own list of the group's invoices.
                                        controleExecucaoThread.thrd = new Thread(() => ThreadNFSE(item.grupo, item.empresa, item.filial, item.lstNotaFiscalServico.ToList()));
                                        controleExecucaoThread.thrd.Start();
                                        // The entry is added right after Start, so the next pass
                                        // finds this key and does not start a duplicate thread.
                                        ControleExecucaoThreadNFSe.Add(controleExecucaoThread);

                                        plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadNFSe", controleExecucaoThread.processo, controleExecucaoThread.controle, pCnpjCpfCodigoEmissor: "ADICIONADO");
                                    }
                                }
                            }
                        }
                    }

                    // With processarNFSe off, the loop runs one pass and exits, even while
                    // bNonStop is true.
                    if (!ParametroSistema.processarNFSe)
                    {
                        break;
                    }
                    else
                    {
                        // The sleep length comes from BuscaTempoPadrao using the configured time
                        // and interval type; the sleep is skipped once a stop has been requested.
                        if (bNonStop)
                            Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento, ParametroSistema.TipoIntervaloProcessamento));
                    }
                }

                // After a stop, cleanup runs with a null log because the transaction of the last
                // pass has already been disposed.
                if (!bNonStop)
                    RemoveThreadListaNFSe(null);
            }
            catch (Exception ex)
            {
                // Any exception that escapes ends the polling loop for good; it is written only to
                // the Windows event log.
                EventoWindows.GravarEvento(EventoWindowsLog: EventoWindowsLog, EventoWindowsFonte: EventoWindowsFonte, EntryType: System.Diagnostics.EventLogEntryType.Error, exception: ex);
            }
        }

        /// <summary>
        /// Entry point of each NFSe worker thread. It opens its own transaction and log, separate
        /// from the polling loop's, and hands them to ProcessarNFSe. An exception is written to the
        /// Windows event log and ends the thread, which the next cleanup then finds no longer
        /// alive.
        /// </summary>
        private void ThreadNFSE(int pGrupo, int pEmpresa, int pFilial, List<notafiscalservico> pNotaFiscalServico)
        {
            try
            {
                using (Transacao transacao = new Transacao())
                {
                    LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                    transacao.SetProcedureLog(plog.GravaLog);

                    ProcessarNFSE(pGrupo, pEmpresa, pFilial, pNotaFiscalServico, transacao, plog);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog: EventoWindowsLog, EventoWindowsFonte: EventoWindowsFonte, EntryType: System.Diagnostics.EventLogEntryType.Error, exception: ex);
            }
        }
    }
}
