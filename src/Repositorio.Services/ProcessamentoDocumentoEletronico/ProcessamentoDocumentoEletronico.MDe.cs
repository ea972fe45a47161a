/*
 * Runs a polling loop that, on each pass, looks up pending electronic-document events from a
 * look-back window and groups them by group, company and branch. For each branch that has no entry
 * yet in the shared ControleExecucaoThreadMDe list, it starts one background thread. Each thread
 * opens its own transaction and log and hands its events to ProcessarNFe_EventoMDE, which loads
 * the company configuration and processes the events one by one, or to
 * ProcessarNFe_EventoMDE_Download for the download kind. Five lookups run per pass, the download
 * one at most once every five minutes. The loop sleeps between passes and stops when bNonStop or
 * the processing parameter turns false.
 */
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Xml.Schema;
using System.Xml.XPath;
using Repositorio.Services.ProcessamentoDocumentoEletronico;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {

        #region EventoDocumentoEletronico
        /// <summary>
        /// Loops until bNonStop is false or ParametroSistema.processarNFe_EventoMDE is false. Any
        /// exception escaping a pass ends the whole loop and is written to the Windows event log,
        /// while threads already started keep running on their own.
        /// </summary>
        public void ExecutarProcedimentoMDe()
        {
            // Holds the branch key of the group being examined, formatted as grupo.empresa.filial;
            // group 1, company 2, branch 3 gives "1.2.3".
            string cGefu = "";
            // Start of the current five-minute download window; it is set when the method starts,
            // so the first download lookup only happens on a pass at least five minutes after the
            // loop began.
            DateTime dtInicioProcesso = DateTime.Now;
            try
            {
                while (bNonStop == true)
                {
                    // A fresh transaction and log for each pass; both are disposed at the end of
                    // the pass, which is why the worker threads build their own instead of sharing
                    // these.
                    using (var transacao = new DAL.Contexto.Transacao())
                    {
                        var logIncluir = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                        transacao.SetProcedureLog(logIncluir.GravaLog);

                        // Runs before the lookups, so any change it makes to
                        // ControleExecucaoThreadMDe is already seen by the duplicate checks
                        // further down in the same pass.
                        RemoveThreadListaMDe(logIncluir);

                        using (var MDE = new Repositorio.DAL.Repositorios.documentoeletronicoeventoregistradoRepositorio(transacao.getContext()))
                        {
                            // Look-back start is recomputed on each pass: with
                            // DiaAnteriorProcessarDocumento 3, a pass at 10:00 gives 10:00 three
                            // days earlier; a negative value would push the start into the future.
                            DateTime dtinicio = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);

                            #region Eventos registrados (Erro interno, deveserobrigatorio, pagamentonaorealizado
                            // ToList materialises the result while the repository is open, so the
                            // grouping and the thread lambdas below work on memory and never touch
                            // the repository after it is disposed at the end of the pass.
                            var evtMDE = MDE.BuscarEventoAutomatico((int)Repositorio.Entidades.Repositorios.documentoeletronicoeventoregistrado.enuevento.ManifestacaoDestinatario_ErroInterno,
                                            0, 0, (int)enutipoevento.EventoDocumentoEletronico, ParametroSistema.TipoInclusaoNFe_EventoMDE, dtinicio).ToList();

                            if (evtMDE.Count() > 0)
                            {
                                // One entry per group/company/branch, so all events of a branch
                                // found by this lookup go to a single thread.
                                foreach (var item in evtMDE.GroupBy(x => new { x.grupodocumento, x.empresadocumento, x.filialdocumento })
                                                .Select(y => new { Grupo = y.Key.grupodocumento, Empresa = y.Key.empresadocumento, Filial = y.Key.filialdocumento, mde = y }))
                                {
                                    cGefu = string.Format("{0}.{1}.{2}", item.Grupo, item.Empresa, item.Filial);
                                    // The key is checked against every entry whatever its
                                    // processo, so a branch with a live entry from any of the five
                                    // sections gets no second thread; its events wait for a later
                                    // pass once that entry is gone.
                                    if (ControleExecucaoThreadMDe.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                    {

                                        // The lambda captures item, which is a new variable on
                                        // each foreach step, so each thread receives its own
                                        // branch values and event group; item.mde.ToList() runs on
                                        // the new thread and copies the group there.
                                        var cThread = new ControleEmissao
                                        {
                                            processo = "MDE",
                                            controle = cGefu,
                                            dtexecucao = DateTime.Now,
                                            thrd = new Thread(() => ThreadNFE_EventoMDE(item.Grupo, item.Empresa, item.Filial, item.mde.ToList()))
                                        };
                                        // The thread is started and then recorded; the duplicate
                                        // check above looks only at the list entry, not at whether
                                        // the thread is still alive.
                                        cThread.thrd.Start();
                                        ControleExecucaoThreadMDe.Add(cThread);

                                        // One debug record per thread started, tagged ADICIONADO
                                        // with the process label and branch key.
                                        logIncluir.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadMDe", cThread.processo, cThread.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                                    }
                                }
                            }
                            #endregion

                            #region EventoDesacordoPrestacaoServico
                            // Same flow as the first lookup with another event code; processo
                            // "DESACORDOPRESTSERV" only labels the list entry and the log, and the
                            // same worker method handles these events.
                            var evtDesacordoPrestSrv = MDE.BuscarEventoAutomatico(
                                                (int)Repositorio.Entidades.Repositorios.documentoeletronicoeventoregistrado.enuevento.EventoMDfe_EncerramentoSEFAZ, 0, 0,
                                                (int)enutipoevento.EventoDocumentoEletronico, ParametroSistema.TipoInclusaoNFe_EventoMDE, dtinicio).ToList();
                            if (evtDesacordoPrestSrv.Count() > 0)
                            {
                                foreach (var item in evtDesacordoPrestSrv.GroupBy(x => new { x.grupodocumento, x.empresadocumento, x.filialdocumento })
                                                .Select(y => new { Grupo = y.Key.grupodocumento, Empresa = y.Key.empresadocumento, Filial = y.Key.filialdocumento, mde = y }))
                                {
                                    cGefu = string.Format("{0}.{1}.{2}", item.Grupo, item.Empresa, item.Filial);
                                    // A branch already given a thread by the first section in this
                                    // pass is skipped here, and so on for each later section.
                                    if (ControleExecucaoThreadMDe.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                    {

                                        var cThread = new ControleEmissao
                                        {
                                            processo = "DESACORDOPRESTSERV",
                                            controle = cGefu,
                                            dtexecucao = DateTime.Now,
                                            thrd = new Thread(() => ThreadNFE_EventoMDE(item.Grupo, item.Empresa, item.Filial, item.mde.ToList()))
                                        };
                                        cThread.thrd.Start();
                                        ControleExecucaoThreadMDe.Add(cThread);

                                        logIncluir.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadMDe", cThread.processo, cThread.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                                    }
                                }
                            }
                            #endregion

                            #region Comprovante de Entrega
                            // Third lookup with the same flow; its entries carry processo
                            // "CTECOMPROVANTEENTREGA" but still run ThreadNFE_EventoMDE.
                            var evtDocCompErroComunicacaoSEFAZ = MDE.BuscarEventoAutomatico(
                                    (int)Repositorio.Entidades.Repositorios.documentoeletronicoeventoregistrado.enuevento.EventoPendenteCte_CancelamentoSEFAZ, 0, 0,
                                    (int)enutipoevento.EventoDocumentoEletronico, ParametroSistema.TipoInclusaoNFe_EventoMDE, dtinicio).ToList();

                            if (evtDocCompErroComunicacaoSEFAZ.Count() > 0)
                            {
                                foreach (var item in evtDocCompErroComunicacaoSEFAZ.GroupBy(x => new { x.grupodocumento, x.empresadocumento, x.filialdocumento })
                                                .Select(y => new { Grupo = y.Key.grupodocumento, Empresa = y.Key.empresadocumento, Filial = y.Key.filialdocumento, mde = y }))
                                {
                                    cGefu = string.Format("{0}.{1}.{2}", item.Grupo, item.Empresa, item.Filial);
                                    if (ControleExecucaoThreadMDe.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                    {

                                        var cThread = new ControleEmissao
                                        {
                                            processo = "CTECOMPROVANTEENTREGA",
                                            controle = cGefu,
                                            dtexecucao = DateTime.Now,
                                            thrd = new Thread(() => ThreadNFE_EventoMDE(item.Grupo, item.Empresa, item.Filial, item.mde.ToList()))
                                        };
                                        cThread.thrd.Start();
                                        ControleExecucaoThreadMDe.Add(cThread);

                                        logIncluir.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadMDe", cThread.processo, cThread.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                                    }
                                }
                            }
                            #endregion

                            #region Manifestacao Destinatario_Download
                            // Throttles the download lookup: with the window opened at 10:00,
                            // passes at 10:03 skip it, and a pass at 10:05:30 runs it and restarts
                            // the window from 10:05:30, so the real gap also depends on the sleep
                            // between passes.
                            if (DateTime.Now - dtInicioProcesso >= new TimeSpan(0, 05, 0))
                            {
                                dtInicioProcesso = DateTime.Now;

                                // Differs from the first lookup only in the event type passed,
                                // enutipoevento.ManifestacaoDestinatario instead of
                                // EventoDocumentoEletronico.
                                var evtMDE_Download = MDE.BuscarEventoAutomatico((int)Repositorio.Entidades.Repositorios.documentoeletronicoeventoregistrado.enuevento.ManifestacaoDestinatario_ErroInterno,
                                                  0, 0, (int)enutipoevento.ManifestacaoDestinatario, ParametroSistema.TipoInclusaoNFe_EventoMDE, dtinicio).ToList();

                                if (evtMDE_Download.Count() > 0)
                                {
                                    foreach (var item in evtMDE_Download.GroupBy(x => new { x.grupodocumento, x.empresadocumento, x.filialdocumento })
                                                    .Select(y => new { Grupo = y.Key.grupodocumento, Empresa = y.Key.empresadocumento, Filial = y.Key.filialdocumento, mde = y }))
                                    {
                                        cGefu = string.Format("{0}.{1}.{2}", item.Grupo, item.Empresa, item.Filial);
                                        if (ControleExecucaoThreadMDe.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                        {

                                            // These threads call the download worker instead of
                                            // ThreadNFE_EventoMDE, but share the same list and key
                                            // format, so a branch busy with any other section is
                                            // skipped here too.
                                            var cThread = new ControleEmissao
                                            {
                                                processo = "MDE_DOWNLOAD",
                                                controle = cGefu,
                                                dtexecucao = DateTime.Now,
                                                thrd = new Thread(() => ThreadNFe_EventoMDE_Download(item.Grupo, item.Empresa, item.Filial, item.mde.ToList()))
                                            };
                                            cThread.thrd.Start();
                                            ControleExecucaoThreadMDe.Add(cThread);

                                            logIncluir.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadMDe", cThread.processo, cThread.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                                        }
                                    }
                                }
                            }

                            #endregion

                            #region MDFe:
                            // Last lookup of the pass; its entries are labelled "MDFE" and go to
                            // the same worker as the first three sections.
                            var evtEventoMDFE = MDE.BuscarEventoAutomatico((int)Repositorio.Entidades.Repositorios.documentoeletronicoeventoregistrado.enuevento.EventoMDF_Cancelamento,
                                    0, 0, (int)enutipoevento.EventoDocumentoEletronico, ParametroSistema.TipoInclusaoNFe_EventoMDE, dtinicio).ToList();

                            if (evtEventoMDFE.Count() > 0)
                            {
                                foreach (var item in evtEventoMDFE.GroupBy(x => new { x.grupodocumento, x.empresadocumento, x.filialdocumento })
                                                .Select(y => new { Grupo = y.Key.grupodocumento, Empresa = y.Key.empresadocumento, Filial = y.Key.filialdocumento, mde = y }))
                                {
                                    cGefu = string.Format("{0}.{1}.{2}", item.Grupo, item.Empresa, item.Filial);
                                    if (ControleExecucaoThreadMDe.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                    {

                                        var cThread = new ControleEmissao
                                        {
                                            processo = "MDFE",
                                            controle = cGefu,
                                            dtexecucao = DateTime.Now,
                                            thrd = new Thread(() => ThreadNFE_EventoMDE(item.Grupo, item.Empresa, item.Filial, item.mde.ToList()))
                                        };
                                        cThread.thrd.Start();
                                        ControleExecucaoThreadMDe.Add(cThread);

                                        logIncluir.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadMDe", cThread.processo, cThread.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                                    }
                                }
                            }
                            #endregion
                        }
                    }

                    // With the processing parameter off, the loop exits after one pass, skipping
                    // the sleep and also the cleanup below, since bNonStop is still true.
                    if (ParametroSistema.processarNFe_EventoMDE == false)
                        break;

                    // bNonStop is read again so a stop request made during the pass avoids a full
                    // sleep before the loop condition sees it.
                    if (bNonStop == true)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoNFe_EventoMDE));
                }

                // Cleanup on stop; null is passed as the log because the per-pass transaction and
                // log went out of scope with the loop body.
                if (bNonStop == false)
                    RemoveThreadListaMDe(null);
            }
            catch (Exception e)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, e);
            }

        }
        /// <summary>
        /// Worker entry point for one branch, which owns its transaction and log for the whole run.
        /// Anything thrown, including by building the transaction or log, goes to the Windows event
        /// log, since no LogIncluir may exist at that point.
        /// </summary>
        private void ThreadNFE_EventoMDE(int pGrupo, int pEmpresa, int pFilial, List<Repositorio.Entidades.Repositorios.documentoeletronicoeventoregistrado> pMDe)
        {
            try
            {

                using (var trans = new DAL.Contexto.Transacao())
                {
                    var logIncluir = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, trans.getContext());
                    // The log writer is registered on the transaction before processing starts,
                    // matching the order used in the polling loop.
                    trans.SetProcedureLog(logIncluir.GravaLog);

                    // The transaction stays open until processing returns and is disposed when
                    // this using block ends.
                    ProcessarNFe_EventoMDE(pGrupo, pEmpresa, pFilial, pMDe, trans, logIncluir);
                }
            }
            catch (Exception e)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, e);
            }
        }

        /// <summary>
        /// The caller owns pTransacao and plog. The configuration is looked up by group and company
        /// only, then the events are processed in list order with that one configuration. An
        /// exception from any event stops the rest of the list and is logged as Error through plog,
        /// so it does not reach the calling thread.
        /// </summary>
        public void ProcessarNFe_EventoMDE(int pGrupo, int pEmpresa, int pFilial, List<Repositorio.Entidades.Repositorios.documentoeletronicoeventoregistrado> pMDe,
                                        DAL.Contexto.Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {
                Repositorio.Entidades.Repositorios.empresa_configuracao Config = null;

                using (var EmpresaConfig = new Repositorio.DAL.Repositorios.empresa_configuracaoRepositorio(pTransacao.getContext()))
                    Config = EmpresaConfig.Find(pGrupo, pEmpresa);

                // Without a configuration, no event in the list is processed; only a warning is
                // written and the method returns normally.
                if (Config == null)
                {
                    string cfrase = string.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", pGrupo, pEmpresa);
                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarNFe_EventoMDE", cfrase);
                    return;
                }

                // Every event shares the same configuration, transaction and log, so work done for
                // earlier events lives in the same transaction as later ones.
                foreach (var mde in pMDe)
                    processarEventoRegistrado(mde, Config, pTransacao, plog);
            }
            catch (Exception e)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNFe_EventoMDE", e, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Same structure as ThreadNFE_EventoMDE, started by the download section of the loop,
        /// handing the list to ProcessarNFe_EventoMDE_Download inside its own transaction and log.
        /// </summary>
        private void ThreadNFe_EventoMDE_Download(int pGrupo, int pEmpresa, int pFilial, List<Repositorio.Entidades.Repositorios.documentoeletronicoeventoregistrado> pMDe)
        {
            try
            {
                using (var trans = new DAL.Contexto.Transacao())
                {
                    var logIncluir = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, trans.getContext());
                    trans.SetProcedureLog(logIncluir.GravaLog);

                    ProcessarNFe_EventoMDE_Download(pGrupo, pEmpresa, pFilial, pMDe, trans, logIncluir);
                }
            }
            catch (Exception e)
            {
                // Failures here are recorded only in the Windows event log, because the
                // transaction-bound log may not exist or may already be disposed.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, e);
            }
        }
        #endregion
    }
}
