/*
 * Works through queued xmldownload rows (situacao 1) by access key and records each row's outcome
 * in the same table. ExecutarDownloadXML groups the rows by grupo and empresa and calls
 * DownloadNFeDistribuicaoDFe on the DrateVioVirtual2 service for each one. It then checks whether
 * an xmldocumentoeletronico row with that key exists; where the call failed or no row exists, it
 * may retry through SimConsulta. Each row ends with situacao 2 or 3 or stays unchanged.
 * ThreadDownloadXML repeats this while bNonStop holds, using a fresh transaction on each pass, and
 * RemoveThreadLista prunes or stops the worker threads tracked in ControleExecucaoThread.
 */
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        /// <summary>
        /// Removes finished threads from ControleExecucaoThread, and once bNonStop is false also
        /// stops and waits for the live ones; errors are only logged when plog is given.
        /// </summary>
        public void RemoveThreadLista(LogIncluir plog)
        {
            try
            {
                // Iterates over a copy so that removing items from ControleExecucaoThread inside
                // the loop does not disturb the enumeration.
                foreach (ControleEmissao item in ControleExecucaoThread.ToList())
                {
                    if (!item.thrd.IsAlive)
                    {
                        if (plog != null)
                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", item.processo, item.controle, null, null, null, null, null, null, null, null, "REMOVIDO", null, null, null, null, null, null);

                        ControleExecucaoThread.Remove(item);
                        continue;
                    }

                    // While the service is running, live threads are left in the list untouched.
                    if (bNonStop)
                        continue;

                    // Only a thread blocked in sleep, wait or join is aborted; any other live
                    // thread is not interrupted.
                    if (item.thrd.ThreadState == ThreadState.WaitSleepJoin)
                        item.thrd.Abort();
                    // For a thread that was not aborted, Join blocks until it ends by itself, so
                    // this call can wait for a full pass of that thread's work.
                    item.thrd.Join();

                    ControleExecucaoThread.Remove(item);
                }
            }
            catch (Exception ex)
            {
                if (plog != null)
                    plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThread", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Worker loop body: one download pass per iteration. It ends when bNonStop turns false,
        /// when DownloadXMLChaveAcesso is off, or on an uncaught exception.
        /// </summary>
        private void ThreadDownloadXML()
        {
            try
            {
                while (bNonStop)
                {
                    // A new transaction and logger are built on every pass and disposed at its
                    // end, so no context carries over between passes.
                    using (DAL.Contexto.Transacao pTransacao = new DAL.Contexto.Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        pTransacao.SetProcedureLog(plog.GravaLog);

                        ExecutarDownloadXML(pTransacao, plog);
                    }

                    // With DownloadXMLChaveAcesso off, exactly one pass runs and the thread then
                    // exits.
                    if (!ParametroSistema.DownloadXMLChaveAcesso)
                        break;

                    // bNonStop is checked again so that a stop requested during the pass does not
                    // wait out another sleep.
                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoDownloadXML));
                }
            }
            catch (Exception ex)
            {
                // No logger is in scope here, so the failure goes only to the Windows event log,
                // and the thread ends.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }
        
        /// <summary>
        /// Processes every xmldownload row with situacao 1 once, inside the caller's transaction.
        /// The caller keeps ownership of pTransacao; only the proxies and the xmldownload
        /// repository are disposed here.
        /// </summary>
        public void ExecutarDownloadXML(DAL.Contexto.Transacao pTransacao, LogIncluir plog)
        {
            // Set when the first service could not deliver the document, and this enables the
            // SimConsulta fallback for the current row.
            bool blnLiberarConsultaSim = false;
            string cMensagemWS = "";
            xmldownloadRepositorio XMLdownloadRepositorio = new xmldownloadRepositorio(pTransacao.getContext());
            global::Services.WS.SimConsulta.SimConsulta WSSimConsulta = new global::Services.WS.SimConsulta.SimConsulta();
            // Both proxy URLs are plain concatenations onto cUrlWebService, so the base must
            // already end with its path separator.
            WSSimConsulta.Url = cUrlWebService + "DrateVio/EDIWS/SimConsulta.asmx";
            Repositorio.Services.WS.Drateviovirtual2.DrateVioVirtual2 WSDrateviovirtual2 = new Repositorio.Services.WS.Drateviovirtual2.DrateVioVirtual2();
            WSDrateviovirtual2.Url = cUrlWebService + "DrateVio/EDIWS/DrateVioVirtual2.asmx";

            try
            {
                dratevioi_empresa_configuracao cRegistroEmpresaConfiguracao = null;
                // Sorting by filial before grouping means each group's documents are handled in
                // filial order.
                List<xmldownload> listXMLdownload = XMLdownloadRepositorio.Get(x => x.situacao == 1).OrderBy(x => x.filial).ToList();
                if (listXMLdownload.Count() > 0)
                {
                    // Groups keep the order in which their first row appears. For example, rows
                    // (1,2,filial 1), (1,1,filial 2), (1,1,filial 3) give group (1,2) first, then
                    // group (1,1) with filial 2 before filial 3.
                    foreach (var XMLdownloadGE in (from x in listXMLdownload
                                                   group x by new
                                                   {
                                                       x.grupo,
                                                       x.empresa
                                                   } into y
                                                   select new
                                                   {
                                                       Grupo = y.Key.grupo,
                                                       Empresa = y.Key.empresa,
                                                       listDoc = y
                                                   }))
                    {
                        // The configuration is looked up once per group. When none matches, it is
                        // null and the SimConsulta fallback is skipped for every row in that
                        // group.
                        using (dratevioi_empresa_configuracaoRepositorio dratevioi_empresa_configuracaoRepositorio = new dratevioi_empresa_configuracaoRepositorio(pTransacao.getContext()))
                            cRegistroEmpresaConfiguracao = dratevioi_empresa_configuracaoRepositorio.Get(x => x.grupo == XMLdownloadGE.Grupo && x.empresa == XMLdownloadGE.Empresa).FirstOrDefault();

                        foreach (xmldownload x in XMLdownloadGE.listDoc)
                        {
                            // Reset for each row, so one row's fallback decision never carries
                            // over to the next.
                            blnLiberarConsultaSim = false;
                            try
                            {
                                /* WSDrateviovirtual2 */
                                Repositorio.Services.WS.Drateviovirtual2.RetornoDrateVioVirtual2Simples RetornoDrateVioVirtual2Simples = WSDrateviovirtual2.DownloadNFeDistribuicaoDFe(x.grupo, x.empresa, x.filial, x.chaveacesso);
                                // CodigoRetorno false means the service reported an error. The row
                                // becomes situacao 3, but it can still be retried through
                                // SimConsulta below.
                                if (!RetornoDrateVioVirtual2Simples.CodigoRetorno)
                                {
                                    cMensagemWS = String.Format("Erro (Retorno do EDIWS método \"DownloadNFeDistribuicaoDFe\" paramêtros({0},{1},{2},{3})): ", x.grupo, x.empresa, x.filial, x.chaveacesso) + RetornoDrateVioVirtual2Simples.DescricaoRetorno;
                                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarDownloadXML", cMensagemWS, null, null, x.grupo, x.empresa, x.filial, null, null, null, null, null, null, x.chaveacesso);

                                    x.situacao = 3;
                                    x.mensagem = cMensagemWS;
                                    x.dtalt = DateTime.Now;
                                    XMLdownloadRepositorio.Atualizar(x, "situacao", "mensagem", "dtalt");
                                    XMLdownloadRepositorio.SaveAll();
                                    blnLiberarConsultaSim = true;
                                }
                                else
                                {
                                    cMensagemWS = String.Format("Efetuada consulta com sucesso, método \"DownloadNFeDistribuicaoDFe\" paramêtros({0},{1},{2},{3})): ", x.grupo, x.empresa, x.filial, x.chaveacesso) + RetornoDrateVioVirtual2Simples.DescricaoRetorno;
                                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarDownloadXML", cMensagemWS, null, null, x.grupo, x.empresa, x.filial, null, null, null, null, null, null, x.chaveacesso);

                                    using (xmldocumentoeletronicoRepositorio postRequestXMLdocumentoeletronicoRepositorio = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                                    {
                                        // A successful call alone does not settle the row. It
                                        // counts as done only if an xmldocumentoeletronico row
                                        // with the same chaveacesso now exists.
                                        if (postRequestXMLdocumentoeletronicoRepositorio.Get(y => y.chaveacesso == x.chaveacesso).FirstOrDefault() != null)
                                        {
                                            x.situacao = 2;
                                            x.mensagem = cMensagemWS;
                                            x.dtalt = DateTime.Now;
                                            XMLdownloadRepositorio.Atualizar(x, "situacao", "mensagem", "dtalt");
                                            XMLdownloadRepositorio.SaveAll();
                                        }
                                        else
                                        {
                                            // situacao is left unchanged here. If the fallback
                                            // below does not run, the row is still at 1 and is
                                            // selected again on the next pass.
                                            x.mensagem = cMensagemWS;
                                            x.dtalt = DateTime.Now;
                                            XMLdownloadRepositorio.Atualizar(x, "mensagem", "dtalt");
                                            XMLdownloadRepositorio.SaveAll();
                                            blnLiberarConsultaSim = true;
                                        }
                                    }
                                }

                                // The fallback runs when the first call failed or produced no
                                // document row, and only when the group's configuration has a
                                // non-empty chaveacessosim.
                                if (blnLiberarConsultaSim && cRegistroEmpresaConfiguracao != null && !String.IsNullOrEmpty(cRegistroEmpresaConfiguracao.chaveacessosim))
                                {
                                    global::Services.WS.SimConsulta.RetornoWSSimConsulta RetornoWSSimConsulta = WSSimConsulta.ConsultaSimNFeCompleta(x.grupo, x.empresa, x.filial, x.chaveacesso, false);
                                    // An error flag from SimConsulta marks the row as failed
                                    // (situacao 3), whatever the first step recorded.
                                    if (RetornoWSSimConsulta.erro)
                                    {
                                        cMensagemWS = String.Format("Efetuada consulta mas não foi possível efetuar o download, método \"ConsultaSimNFeCompleta\" paramêtros({0},{1},{2},{3}): ", x.grupo, x.empresa, x.filial, x.chaveacesso) + RetornoWSSimConsulta.mensagem;
                                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ExecutarDownloadXML", cMensagemWS, null, null, x.grupo, x.empresa, x.filial, null, null, null, null, null, null, x.chaveacesso);

                                        x.situacao = 3;
                                        x.mensagem = cMensagemWS;
                                        x.dtalt = DateTime.Now;
                                        XMLdownloadRepositorio.Atualizar(x, "situacao", "mensagem", "dtalt");
                                        XMLdownloadRepositorio.SaveAll();
                                    }
                                    else
                                    {
                                        // This repository is built from the log callback, not from
                                        // pTransacao's context as in the check above.
                                        using (xmldocumentoeletronicoRepositorio xmldocumentoeletronicoRepositorio = new xmldocumentoeletronicoRepositorio(plog.GravaLog))
                                        {
                                            // As with the first service, success is judged by
                                            // whether the document row now exists, not by the
                                            // call's return alone.
                                            if (xmldocumentoeletronicoRepositorio.Get(y => y.chaveacesso == x.chaveacesso).FirstOrDefault() != null)
                                            {
                                                cMensagemWS = String.Format("Efetuada consulta com sucesso, método \"ConsultaSimNFeCompleta\" paramêtros({0},{1},{2},{3}): ", x.grupo, x.empresa, x.filial, x.chaveacesso);
                                                plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarDownloadXML", cMensagemWS, null, null, x.grupo, x.empresa, x.filial, null, null, null, null, null, null, x.chaveacesso);

                                                // mensagem is not updated in this branch, so the
                                                // stored text stays the one written by the
                                                // DrateVioVirtual2 step.
                                                x.situacao = 2;
                                                x.dtalt = DateTime.Now;
                                                XMLdownloadRepositorio.Atualizar(x, "situacao", "dtalt");
                                                XMLdownloadRepositorio.SaveAll();
                                            }
                                            else
                                            {
                                                cMensagemWS = String.Format("Efetuada consulta mas não foi possível efetuar o download, método \"ConsultaSimNFeCompleta\" paramêtros({0},{1},{2},{3}): ", x.grupo, x.empresa, x.filial, x.chaveacesso);
                                                plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ExecutarDownloadXML", cMensagemWS, null, null, x.grupo, x.empresa, x.filial, null, null, null, null, null, null, x.chaveacesso);

                                                x.situacao = 3;
                                                x.mensagem = cMensagemWS;
                                                x.dtalt = DateTime.Now;
                                                XMLdownloadRepositorio.Atualizar(x, "situacao", "mensagem", "dtalt");
                                                XMLdownloadRepositorio.SaveAll();
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure on one row is logged and processing moves to the next
                                // row. Whatever situacao was last saved stays in place, so a row
                                // still at 1 is picked up again on the next pass.
                                cMensagemWS = String.Format("Url WebService: {0},", WSDrateviovirtual2.Url);
                                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarDownloadXML", cMensagemWS, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when loading, grouping or the configuration lookup throws, which ends
                // the whole pass.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarDownloadXML", ex, true, EventoWindowsLog, EventoWindowsFonte);
            }
            finally
            {
                // Runs even after an exception, so the proxies and the xmldownload repository are
                // always released at the end of the pass.
                WSSimConsulta.Dispose();
                WSDrateviovirtual2.Dispose();

                XMLdownloadRepositorio.Dispose();
            }
        }
    }
}
