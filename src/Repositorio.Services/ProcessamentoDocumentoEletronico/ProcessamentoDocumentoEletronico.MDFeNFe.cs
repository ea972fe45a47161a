/*
 * Drives the MDF-e and NF-e stages of electronic document processing for one grupo/empresa/filial
 * at a time. ProcessarMDFe first synchronizes lot documents flagged for synchronization, then
 * transmits generated lots once EncerrarMDFeAnteriorEmAberto allows it, and finally handles
 * returns for transmitted lots. ProcessarNFe does the same transmit-then-return pass for NF-e,
 * without the synchronization or closing steps. ExecutarProcedimentoNFe is a polling loop that
 * groups pending notes by grupo, empresa and filial and starts one ThreadNFE per key, tracking
 * each in ControleExecucaoThreadNFe. The RemoveThreadLista methods prune finished threads and,
 * once the shared bNonStop flag is false, join the ones still running.
 */
using Newtonsoft.Json;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Web.Services.Description;
using System.Xml.Serialization;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        public void ProcessarMDFe(int pGrupo, int pEmpresa, int pFilial, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // Cutoff for how far back rows are considered, keeping the current time of day;
                // for example, with DiaAnteriorProcessarDocumento = 5, a call at 10:00 only takes
                // rows whose dtinc is at or after 10:00 five days earlier.
                DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);

                empresa_configuracao empresaConfiguracao = null;
                // Configuration is looked up by grupo and empresa only, so every filial of the
                // same empresa shares it; the result may be null and is only checked after the
                // synchronization loop.
                using (empresa_configuracaoRepositorio empresaConfiguracaoRepositorio = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                    empresaConfiguracao = empresaConfiguracaoRepositorio.Find(pGrupo, pEmpresa);

                using (documentoeletronicolote_documentoRepositorio dloteRepositorio = new documentoeletronicolote_documentoRepositorio(pTransacao.getContext()))
                {
                    List<documentoeletronicolote_documento> listaDESincronizar = null;
                    // Two ways to select the documents to synchronize: with
                    // processarSomenteTipoInclusaoEspecifica set, the repository query restricted
                    // to TipoInclusaoMDFe is used; otherwise the inline filter takes Gerado MDF-e
                    // documents of this filial still flagged sincronizarsefaz = Sim, ordered by
                    // filial and unidade.
                    if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                        listaDESincronizar = dloteRepositorio.BuscarLoteDocumentoTipoInclusaoSincronizar((int)enuTipoDocumento.MDFe, pGrupo, pEmpresa, pFilial, ParametroSistema.TipoInclusaoMDFe, dtInclusaoFiltro).ToList();
                    else
                        listaDESincronizar = dloteRepositorio.Get(x => x.situacao == (int)enuStatusLote.Gerado
                                                                                    && x.sincronizarsefaz == (int)enuSimNao.Sim
                                                                                    && x.tipodocumento == (int)enuTipoDocumento.MDFe
                                                                                    && x.grupo == pGrupo
                                                                                    && x.empresa == pEmpresa
                                                                                    && x.filialdocumento == pFilial
                                                                                    && x.dtinc >= dtInclusaoFiltro)
                                                                                .OrderBy(x => x.filialdocumento)
                                                                                .ThenBy(x => x.unidadedocumento).ToList();

                    // Each document is synchronized and then marked Concluido one at a time; an
                    // exception in the middle stops the loop, and the documents not yet reached
                    // keep sincronizarsefaz = Sim and are picked up again on a later run.
                    foreach (documentoeletronicolote_documento loteDoc in listaDESincronizar)
                    {
                        SincronizarLoteDocumento(loteDoc, empresaConfiguracao, pTransacao, plog);

                        // Re-reads the row by its full key (grupo, empresa, uf, tipodocumento,
                        // numerolote, sequencia) after synchronization and changes only the
                        // sincronizarsefaz column, saving right away so the mark persists even if
                        // a later document fails.
                        documentoeletronicolote_documento doc = dloteRepositorio.Find(loteDoc.grupo, loteDoc.empresa, loteDoc.uf, loteDoc.tipodocumento, loteDoc.numerolote, loteDoc.sequencia);
                        doc.sincronizarsefaz = (int)enuSimNao.Concluido;
                        dloteRepositorio.Atualizar(doc, "sincronizarsefaz");
                        dloteRepositorio.SaveAll();
                    }
                }

                // Lotes Processar
                using (documentoeletronicoloteRepositorio loteDERepositorio = new documentoeletronicoloteRepositorio(pTransacao.getContext()))
                {
                    List<documentoeletronicolote> loteDEListaProcessar = null;
                    // Without a configuration, the lot transmission and return phases are skipped,
                    // and the method ends with a warning.
                    if (empresaConfiguracao == null)
                    {
                        string mensagem = string.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", pGrupo, pEmpresa);
                        plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarMDFe", mensagem, null, (int)enuTipoDocumento.MDFe, pGrupo, pEmpresa);
                        return;
                    }

                    // Selects generated MDF-e lots; the inline filter also requires
                    // qtdtentativatransmissao < 3, so a lot is tried while its counter is 0, 1 or
                    // 2 and is dropped from this query from 3 onward.
                    if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                        loteDEListaProcessar = loteDERepositorio.BuscarLoteTipoInclusao((int)enuTipoDocumento.MDFe, pGrupo, pEmpresa, pFilial, ParametroSistema.TipoInclusaoMDFe, (int)enuStatusLote.Gerado, dtInclusaoFiltro).ToList();
                    else
                        loteDEListaProcessar = loteDERepositorio.Get(x => x.situacao == (int)enuStatusLote.Gerado
                                                                                    && x.tipodocumento == (int)enuTipoDocumento.MDFe
                                                                                    && x.grupo == pGrupo
                                                                                    && x.empresa == pEmpresa
                                                                                    && x.filial == pFilial
                                                                                    && x.qtdtentativatransmissao < 3
                                                                                    && x.dtinc >= dtInclusaoFiltro)
                                                                                .OrderBy(x => x.grupo)
                                                                                .ThenBy(x => x.empresa)
                                                                                .ThenBy(x => x.filial)
                                                                                .ThenBy(x => x.unidade).ToList();

                    // A lot is transmitted only when EncerrarMDFeAnteriorEmAberto returns true;
                    // otherwise it stays unprocessed here and is selected again on a later run.
                    foreach (documentoeletronicolote loteDEProcessar in loteDEListaProcessar)
                        if (EncerrarMDFeAnteriorEmAberto(loteDEProcessar, pTransacao, plog))
                            processarLote(loteDEProcessar, pTransacao, plog);


                    // Processar Retornos Pendentes
                    if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                        loteDEListaProcessar = loteDERepositorio.BuscarLoteTipoInclusao((int)enuTipoDocumento.MDFe, pGrupo, pEmpresa, pFilial, ParametroSistema.TipoInclusaoMDFe, (int)enuStatusLote.Transmitido, dtInclusaoFiltro).ToList();
                    else
                        loteDEListaProcessar = loteDERepositorio.Get(x => x.situacao == (int)enuStatusLote.Transmitido
                                                                                    && x.tipodocumento == (int)enuTipoDocumento.MDFe
                                                                                    && x.grupo == pGrupo
                                                                                    && x.empresa == pEmpresa
                                                                                    && x.filial == pFilial
                                                                                    && x.qtdtentativatransmissao < 3
                                                                                    && x.dtinc >= dtInclusaoFiltro)
                                                                            .OrderBy(x => x.grupo)
                                                                            .ThenBy(x => x.empresa)
                                                                            .ThenBy(x => x.filial)
                                                                            .ThenBy(x => x.unidade).ToList();

                    // Handles lots already in Transmitido; the same attempt limit and date cutoff
                    // apply as in the transmission query above.
                    foreach (documentoeletronicolote loteDEProcessar in loteDEListaProcessar)
                        processarRetornoEnvioLote(loteDEProcessar, empresaConfiguracao, pTransacao, plog, true);
                }
            }
            catch (Exception ex)
            {
                // Any exception from the synchronization, transmission or return phases ends the
                // whole call, so the remaining lots of this filial wait for the next run.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarMDFe", null, null, (int)enuTipoDocumento.MDFe, pGrupo, pEmpresa, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Iterates over a ToList copy so that removing entries from ControleExecucaoThreadMDFe
        /// does not break the enumeration. Dead threads are removed at once; live threads are kept
        /// while bNonStop is true, and when stopping, Join blocks until each one finishes before it
        /// is removed. A null plog is allowed and simply skips logging.
        /// </summary>
        private void RemoveThreadListaMDFe(LogIncluir plog)
        {
            try
            {
                foreach (ControleEmissao controleThread in ControleExecucaoThreadMDFe.ToList())
                {
                    if (!controleThread.thrd.IsAlive)
                    {
                        if (plog != null)
                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadMDFe", controleThread.processo, controleThread.controle, pCnpjCpfCodigoEmissor: "REMOVIDO");

                        ControleExecucaoThreadMDFe.Remove(controleThread);
                    }
                    else
                    {
                        if (!bNonStop)
                        {
                            controleThread.thrd.Join();
                            ControleExecucaoThreadMDFe.Remove(controleThread);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (plog != null)
                    plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThreadMDFe", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Runs the MDF-e closing pass in a loop, opening a new Transacao and LogIncluir each time
        /// so no context outlives a pass. With processarEncerramentoAutomaticoMDFE false it runs
        /// exactly once; otherwise it sleeps the configured interval between passes.
        /// </summary>
        private void ThreadMDFeEncerramento()
        {
            try
            {
                while (bNonStop)
                {
                    using (Transacao executarbanco = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, executarbanco.getContext());
                        executarbanco.SetProcedureLog(plog.GravaLog);

                        ProcessarEncerrarMDFe(executarbanco, plog);
                    }

                    if (!ParametroSistema.processarEncerramentoAutomaticoMDFE)
                        break;
                    else
                    {
                        // Re-checks the stop flag so a stop requested during the pass does not
                        // wait a full sleep interval before the loop condition is tested.
                        if (bNonStop)
                            Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoMDFEEncerramento));
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop for good; it is only written to the Windows event
                // log, because the per-pass log has already been disposed.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Polling loop for NF-e: each pass prunes finished worker threads, loads pending notes and
        /// starts at most one ThreadNFE per grupo/empresa/filial key not already in
        /// ControleExecucaoThreadNFe.
        /// </summary>
        private void ExecutarProcedimentoNFe()
        {
            try
            {
                // Control key for a worker thread; for example, grupo 1, empresa 2, filial 3 gives
                // "1.2.3", the value matched against ControleEmissao.controle.
                string cGefu = "";
                while (bNonStop)
                {
                    using (Transacao executarbanco = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, executarbanco.getContext());
                        executarbanco.SetProcedureLog(plog.GravaLog);

                        // Pruning before the scan frees the keys of threads that have ended, so
                        // their filial can get a new thread in this same pass.
                        RemoveThreadListaNFe(plog);

                        using (notafiscalsaidaRepositorio repositorio = new notafiscalsaidaRepositorio(executarbanco.getContext()))
                        {
                            DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);
                            List<notafiscalsaida> lNotas;
                            // A null TipoInclusaoNFe argument requests notes of any inclusion
                            // type; both calls use the same date cutoff.
                            if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                                lNotas = repositorio.BuscarNFePorTipoInclusao(ParametroSistema.TipoInclusaoNFe, dtInclusaoFiltro);
                            else
                                lNotas = repositorio.BuscarNFePorTipoInclusao(null, dtInclusaoFiltro);

                            if (lNotas.Count() > 0)
                            {

                                // Groups the notes so one thread handles one filial; the notes
                                // themselves are not passed on, since the worker re-reads its lots
                                // from the database.
                                var gNotas = lNotas.GroupBy(x => new { x.grupo, x.empresa, x.filial }).Select(y => new
                                {
                                    Grupo = y.Key.grupo,
                                    Empresa = y.Key.empresa,
                                    Filial = y.Key.filial,
                                    key = y
                                });

                                foreach (var item in gNotas)
                                {
                                    cGefu = $"{item.Grupo}.{item.Empresa}.{item.Filial}";

                                    // Skips a key whose thread is still listed, so a slow filial
                                    // is never processed by two threads at once.
                                    if (ControleExecucaoThreadNFe.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                    {

                                        // Inicia Processo
                                        ControleEmissao controle = new ControleEmissao();
                                        controle.processo = "NFE";
                                        controle.controle = cGefu;
                                        controle.dtexecucao = DateTime.Now;
                                        // The lambda captures item, which is a fresh variable on
                                        // each foreach iteration, so each thread gets its own
                                        // grupo, empresa and filial.
                                        controle.thrd = new Thread(() => ThreadNFE(item.Grupo, item.Empresa, item.Filial));
                                        controle.thrd.Start();
                                        // The thread is started before it is added to the list;
                                        // the list is only read and changed from this loop and the
                                        // prune call it makes.
                                        ControleExecucaoThreadNFe.Add(controle);
                                        plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadNFe", controle.processo, controle.controle, pCnpjCpfCodigoEmissor: "ADICIONADO");
                                    }
                                }
                            }
                        }
                    }

                    // With processarNFe false the loop runs a single pass; after leaving the loop
                    // on a stop request, RemoveThreadListaNFe(null) joins the remaining workers
                    // without logging.
                    if (!ParametroSistema.processarNFe)
                        break;
                    else
                    {
                        if (bNonStop)
                            Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoNFe));
                    }
                }

                // Em caso de saida controlada
                if (!bNonStop)
                    RemoveThreadListaNFe(null);
            }
            catch (Exception ex)
            {
                // An exception in a pass ends the polling loop; already running worker threads are
                // left to finish on their own.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Worker body for one filial; it opens its own Transacao and log so its database context
        /// is not shared with the polling loop or other workers, and disposes them when
        /// ProcessarNFe returns.
        /// </summary>
        private void ThreadNFE(int pGrupo, int pEmpresa, int pFilial)
        {
            try
            {
                using (Transacao executarbanco = new Transacao())
                {
                    LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, executarbanco.getContext());
                    executarbanco.SetProcedureLog(plog.GravaLog);

                    ProcessarNFe(pGrupo, pEmpresa, pFilial, executarbanco, plog);
                }
            }
            catch (Exception ex)
            {
                // Exceptions that escape ProcessarNFe, or occur while opening the transaction, end
                // the thread; IsAlive then turns false and the next prune removes its entry.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Same transmit-then-return sequence as ProcessarMDFe, but the configuration is checked
        /// before any query, there is no synchronization or closing step, and lots are not limited
        /// by qtdtentativatransmissao.
        /// </summary>
        public void ProcessarNFe(int pGrupo, int pEmpresa, int pFilial, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (documentoeletronicoloteRepositorio loteDEGrupoEmpRepositorio = new documentoeletronicoloteRepositorio(pTransacao.getContext()))
                {
                    DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);
                    List<documentoeletronicolote> loteDERetornoProcessar = null;
                    empresa_configuracao empresaConfiguracao = null;

                    using (empresa_configuracaoRepositorio empresaConfiguracaoRepositorio = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                        empresaConfiguracao = empresaConfiguracaoRepositorio.Find(pGrupo, pEmpresa);

                    // Returns before selecting lots, so a grupo/empresa without configuration is
                    // neither transmitted nor polled for returns.
                    if (empresaConfiguracao == null)
                    {
                        string mensagem = string.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", pGrupo, pEmpresa);
                        plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarNFe", mensagem, null);
                        return;
                    }

                    // Selects generated NF-e lots, through the repository method restricted to
                    // TipoInclusaoNFe or the inline filter ordered by filial and unidade.
                    if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                        loteDERetornoProcessar = loteDEGrupoEmpRepositorio.BuscarLoteTipoInclusao((int)enuTipoDocumento.NFE, pGrupo, pEmpresa, pFilial, ParametroSistema.TipoInclusaoNFe, (int)enuStatusLote.Gerado, dtInclusaoFiltro).ToList();
                    else
                        loteDERetornoProcessar = loteDEGrupoEmpRepositorio.Get(x => x.situacao == (int)enuStatusLote.Gerado
                                                                                    && x.tipodocumento == (int)enuTipoDocumento.NFE
                                                                                    && x.grupo == pGrupo
                                                                                    && x.empresa == pEmpresa
                                                                                    && x.filial == pFilial
                                                                                    && x.dtinc >= dtInclusaoFiltro)
                                                                            .OrderBy(x => x.filial)
                                                                            .ThenBy(x => x.unidade).ToList();

                    // Lots are transmitted one after another; an exception in processarLote skips
                    // every lot after it, including the return phase below.
                    foreach (documentoeletronicolote loteDEProcessar in loteDERetornoProcessar)
                    {
                        processarLote(loteDEProcessar, pTransacao, plog);
                    }


                    // Second selection, run after transmission, takes NF-e lots already in
                    // Transmitido for processarRetornoEnvioLote.
                    if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                        loteDERetornoProcessar = loteDEGrupoEmpRepositorio.BuscarLoteTipoInclusao((int)enuTipoDocumento.NFE, pGrupo, pEmpresa, pFilial, ParametroSistema.TipoInclusaoNFe, (int)enuStatusLote.Transmitido, dtInclusaoFiltro).ToList();
                    else
                        loteDERetornoProcessar = loteDEGrupoEmpRepositorio.Get(x => x.situacao == (int)enuStatusLote.Transmitido
                                                                                    && x.tipodocumento == (int)enuTipoDocumento.NFE
                                                                                    && x.grupo == pGrupo
                                                                                    && x.empresa == pEmpresa
                                                                                    && x.filial == pFilial
                                                                                    && x.dtinc >= dtInclusaoFiltro)
                                                                               .OrderBy(x => x.filial)
                                                                               .ThenBy(x => x.unidade).ToList();

                    foreach (documentoeletronicolote loteDEProcessar in loteDERetornoProcessar)
                        processarRetornoEnvioLote(loteDEProcessar, empresaConfiguracao, pTransacao, plog, true);
                }
            }
            catch (Exception ex)
            {
                // Logged with the exception and the event log settings, ending this filial's work
                // for the current thread.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarNFe", ex, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Mirrors RemoveThreadListaMDFe for ControleExecucaoThreadNFe: the snapshot copy allows
        /// removal during the loop, dead threads are dropped, and live threads are joined only
        /// after bNonStop has turned false.
        /// </summary>
        private void RemoveThreadListaNFe(LogIncluir plog)
        {
            try
            {
                foreach (ControleEmissao controleThread in ControleExecucaoThreadNFe.ToList())
                {
                    if (!controleThread.thrd.IsAlive)
                    {
                        if (plog != null)
                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadNFe", controleThread.processo, controleThread.controle, pCnpjCpfCodigoEmissor: "REMOVIDO");

                        ControleExecucaoThreadNFe.Remove(controleThread);
                    }
                    else
                    {
                        if (!bNonStop)
                        {
                            // Join blocks the calling loop until the worker finishes its current
                            // ProcessarNFe call, which is how a controlled shutdown waits for
                            // in-flight filials.
                            controleThread.thrd.Join();
                            ControleExecucaoThreadNFe.Remove(controleThread);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (plog != null)
                    plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThreadNFe", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }
    }
}
