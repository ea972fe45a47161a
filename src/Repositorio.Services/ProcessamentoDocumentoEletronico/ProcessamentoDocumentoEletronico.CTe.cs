/*
 * Runs CTe lot processing as a polling service. A dispatcher loop reads pending CTe records inside
 * a lookback window, groups them by grupo/empresa/filial, and starts a worker thread for each
 * group that has no entry in ControleExecucaoThreadCTe. Each worker opens its own transaction and
 * log, and ProcessarCTE then runs three phases in order: synchronizing flagged lot documents,
 * sending generated lots, and polling returns for transmitted lots. The shared bNonStop flag
 * drives every loop here: finished threads are pruned at the start of each dispatcher pass, and
 * live ones are joined once it turns false. A separate loop handles CTe awaiting processing on its
 * own interval.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Net.Security;
using System.Net.Http;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Entidades.Repositorios;
using Repositorio.Entidades;
using Repositorio.DAL;
using Repositorio.DAL.Repositorios;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.Util;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        #region CTe
        /// <summary>
        /// Dispatcher loop, one pass per interval. It only schedules work; the actual lot
        /// processing happens on the worker threads it starts.
        /// </summary>
        public void ExecutarProcedimentoCTe()
        {
            // Holds the current group key so the duplicate check and the session record use the
            // same text.
            string cHint = "";
            try
            {
                while (bNonStop)
                {
                    // A fresh transaction and log are created on every pass and disposed before
                    // the sleep, so no database context is held while idle.
                    using (Transacao IOTransacao = new Transacao())
                    {
                        var plog = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, IOTransacao.getContext());
                        IOTransacao.SetProcedureLog(plog.GravaLog);

                        // Pruning runs before scheduling, so a group whose previous worker has
                        // already ended can get a new thread in this same pass.
                        RemoveThreadListaCTe(plog);
                        using (var IERepositorioCTe = new conhecimentoRepositorio(IOTransacao.getContext()))
                        {
                            // Lookback cutoff; for example, DiaAnteriorProcessarDocumento = 5
                            // gives a cutoff of now minus five days, and older records are not
                            // picked up.
                            DateTime dtInclusaoFiltro = DateTime.Now.AddDays(ParametroSistema.DiaAnteriorProcessarDocumento * -1);

                            List<conhecimento> lstCTE;
                            // When the flag is set, only the configured inclusion type is
                            // searched; otherwise null is passed to the same query.
                            if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                            {
                                lstCTE = IERepositorioCTe.BuscarCTePorTipoInclusao( ParametroSistema.TipoInclusaoCTe, dtInclusaoFiltro);
                            }
                            else
                            {
                                lstCTE = IERepositorioCTe.BuscarCTePorTipoInclusao(null, dtInclusaoFiltro);
                            }

                            if (lstCTE.Count() > 0)
                            {
                                // Each distinct grupo/empresa/filial combination becomes one unit
                                // of work, so a branch with many pending CTe still gets a single
                                // thread.
                                foreach (var item in lstCTE.GroupBy(x => new { x.grupo, x.empresa, x.filial }).Select(y => new { y.Key.grupo, y.Key.empresa, y.Key.filial, o = y }))
                                {
                                    // The key is dotted, e.g. grupo 1, empresa 20, filial 3 gives
                                    // "1.20.3".
                                    cHint = string.Format("{0}.{1}.{2}", item.grupo, item.empresa, item.filial);

                                    // A new thread is started only if no "CTE" entry matching this
                                    // key is still registered, which keeps two workers from
                                    // processing the same branch at once.
                                    if (ControleExecucaoThreadCTe.Where(x => x.processo == "CTE" && x.controle.ConsisteLike(cHint)).FirstOrDefault() == null)
                                    {
                                        ControleEmissao ISessao = new ControleEmissao();
                                        ISessao.processo = "CTE";
                                        ISessao.controle = cHint;
                                        ISessao.dtexecucao = DateTime.Now;
                                        // The foreach variable is a fresh copy on each iteration,
                                        // so each delegate captures its own group values rather
                                        // than the last one.
                                        ISessao.thrd = new Thread(delegate () { ThreadCTE(item.grupo, item.empresa, item.filial); });
                                        ISessao.thrd.Start();
                                        // The thread is registered after it has started; the list
                                        // is changed only by this dispatcher and by
                                        // RemoveThreadListaCTe.
                                        ControleExecucaoThreadCTe.Add(ISessao);

                                        plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThreadCTe", ISessao.processo, ISessao.controle, null, null, null, null, null, null, null, null, "ADICIONADO", null, null, null, null);
                                    }
                                }
                            }
                        }
                    }
                    // The flag is checked after the pass, so at least one pass always runs while
                    // bNonStop is true, even when CTe processing is switched off.
                    if (ParametroSistema.processarCTe == false)
                    {
                        break;
                    }
                    if (bNonStop)
                    {
                        // The wait length comes from the configured amount and interval type
                        // through BuscaTempoPadrao.
                        Thread.Sleep(this.BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento, ParametroSistema.TipoIntervaloProcessamento));
                    }
                }
                // Reached when the service is stopping; passing a null log makes the cleanup join
                // the remaining workers without writing debug entries.
                if (!bNonStop)
                {
                    RemoveThreadListaCTe(null);
                }
            }
            catch (System.Exception erro)
            {
                // Any exception leaves the loop for good, so scheduling stops until the method is
                // called again; the error goes to the Windows event log.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, erro);
            }
        }

        /// <summary>
        /// Thread entry point for one branch. It gets its own transaction, so workers never share a
        /// database context with the dispatcher or with each other.
        /// </summary>
        public void ThreadCTE(int pGrupo, int pEmpresa, int pFilial)
        {
            try
            {
                using (Transacao IOTransacao = new Transacao())
                {
                    var plog = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, IOTransacao.getContext());
                    IOTransacao.SetProcedureLog(plog.GravaLog);

                    ProcessarCTE(pGrupo, pEmpresa, pFilial, IOTransacao, plog);
                }
            }
            catch (System.Exception erro)
            {
                // Exceptions are caught here so a failing worker ends quietly instead of bringing
                // down the process; the dispatcher then treats the thread as finished.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, erro);
            }
        }

        /// <summary>
        /// Runs the three phases for one branch in a fixed order. Sync comes first, lots are sent
        /// next, and returns of already transmitted lots are polled last.
        /// </summary>
        public void ProcessarCTE(int pGrupo, int pEmpresa, int pFilial, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            string cHint = "";

            try
            {
                // Recomputed with the same formula the dispatcher uses, so both select records by
                // the same cutoff.
                DateTime dtInclusaoFiltro = DateTime.Now.AddDays(ParametroSistema.DiaAnteriorProcessarDocumento * -1);

                empresa_configuracao IOEmpresaConfiguracao = null;
                using (var IOEmpresaConfiguracaoRepositorio = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                {
                    // The configuration is looked up by grupo and empresa only, so all filiais of
                    // a company share it.
                    IOEmpresaConfiguracao = IOEmpresaConfiguracaoRepositorio.Find(pGrupo, pEmpresa);
                }
                // Without configuration nothing is processed for the branch; the error is logged
                // and the method returns before any phase.
                if (IOEmpresaConfiguracao == null)
                {
                    cHint = string.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", pGrupo, pEmpresa);
                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ProcessarCTE", cHint, null, (int)Repositorio.Util.enuTipoDocumento.Cte, pGrupo, pEmpresa, pFilial);
                    return;
                }

                #region Sincronizar documentos

                cHint = string.Format("Processar Lote Sincronizar, Grupo: {0}, Empresa: {1}, Filial: {2}.", pGrupo, pEmpresa, pFilial);
                plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Trace, this.ToString() + ".ProcessarCTE", cHint, null, (int)Repositorio.Util.enuTipoDocumento.Cte, pGrupo, pEmpresa, pFilial);

                using (var IORepositorioLoteDocumento = new documentoeletronicolote_documentoRepositorio(pTransacao.getContext()))
                {
                    List<documentoeletronicolote_documento> lstLoteDocumento = null;
                    if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                    {
                        lstLoteDocumento = IORepositorioLoteDocumento.BuscarLoteDocumentoTipoInclusaoSincronizar(((int)Repositorio.Util.enuTipoDocumento.Cte), pGrupo, pEmpresa, pFilial, ParametroSistema.TipoInclusaoCTe, dtInclusaoFiltro).ToList();
                    }
                    else
                    {
                        // Selects generated lot documents still flagged for synchronization, in
                        // filial then unidade order.
                        lstLoteDocumento = IORepositorioLoteDocumento.Get(x => x.situacao == (int)enuStatusLote.Gerado && x.sincronizarsefaz == (int)enuSimNao.Sim && x.tipodocumento == ((int)Repositorio.Util.enuTipoDocumento.Cte) && x.grupo == pGrupo && x.empresa == pEmpresa && x.filialdocumento == pFilial && x.dtinc >= dtInclusaoFiltro)
                                                                         .OrderBy(x => x.filialdocumento)
                                                                         .ThenBy(x => x.unidadedocumento)
                                                                         .ToList();
                    }
                    foreach (var item in lstLoteDocumento)
                    {
                        // Each document is synchronized first and then reloaded by its full key
                        // and marked Concluido. The save is done per item, so a failure midway
                        // keeps the marks already written and those documents are not selected
                        // again.
                        SincronizarLoteDocumento(item, IOEmpresaConfiguracao, pTransacao, plog);

                        var itemLD = IORepositorioLoteDocumento.Find(item.grupo, item.empresa, item.uf, item.tipodocumento, item.numerolote, item.sequencia);
                        itemLD.sincronizarsefaz = (int)enuSimNao.Concluido;
                        IORepositorioLoteDocumento.Atualizar(itemLD, "sincronizarsefaz");
                        IORepositorioLoteDocumento.SaveAll();
                    }
                }

                #endregion

                #region Processar Lote

                using (var IORepositorioLote = new documentoeletronicoloteRepositorio(pTransacao.getContext()))
                {
                    List<documentoeletronicolote> lstLoteAberto = null;

                    cHint = string.Format("Processar Lote Envio, Grupo: {0}, Empresa: {1}, Filial: {2}.", pGrupo, pEmpresa, pFilial);
                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Trace, this.ToString() + ".ProcessarCTE", cHint, null, (int)Repositorio.Util.enuTipoDocumento.Cte, pGrupo, pEmpresa, pFilial);

                    if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                    {
                        lstLoteAberto = IORepositorioLote.BuscarLoteTipoInclusao( ((int)Repositorio.Util.enuTipoDocumento.Cte), pGrupo, pEmpresa, pFilial, ParametroSistema.TipoInclusaoCTe, (int)enuStatusLote.Gerado, dtInclusaoFiltro).ToList();
                    }
                    else
                    {
                        // Besides status and cutoff, lots with three or more transmission attempts
                        // are excluded, which stops endless resending of a failing lot.
                        lstLoteAberto = IORepositorioLote.Get(x => x.situacao == (int)enuStatusLote.Gerado && x.tipodocumento == ((int)Repositorio.Util.enuTipoDocumento.Cte) && x.grupo == pGrupo && x.empresa == pEmpresa && x.filial == pFilial && x.dtinc >= dtInclusaoFiltro && x.qtdtentativatransmissao < 3)
                                                     .OrderBy(x => x.filial)
                                                     .ThenBy(x => x.unidade)
                                                     .ToList();
                    }
                    // Lots that were already generated are sent before any new lots are built.
                    foreach (var item in lstLoteAberto)
                    {
                        processarLote(item, pTransacao, plog);
                    }

                    bool bLogSelectProcedure = false;
                    // The database function builds new lots of up to QtdCTePorLote documents. The
                    // loop repeats while any returned row carries a lot number; a pass that
                    // returns only errors or no lot ends it, which keeps the loop from running
                    // forever.
                    do
                    {
                        bLogSelectProcedure = false;

                        foreach (var item in new fnc_documentoeletronicolote_buscarloteFuncao(pTransacao.getContext()).Executar(((int)Repositorio.Util.enuTipoDocumento.Cte), pGrupo, pEmpresa, pFilial, ParametroSistema.QtdCTePorLote, ParametroSistema.DiaAnteriorProcessarDocumento, ParametroSistema.processarSomenteTipoInclusaoEspecifica))
                        {
                            // Error rows are logged and skipped; they do not stop the other rows
                            // or count as progress.
                            if (item.erro == false)
                            {
                                if (item.numerolote != null)
                                {
                                    bLogSelectProcedure = true;

                                    // The lot returned by the function is reloaded by its key so
                                    // processarLote works on the stored entity.
                                    var itemLoteAberto = new documentoeletronicoloteRepositorio(pTransacao.getContext()).Find(item.grupo.Value, item.empresa.Value, item.uf, item.tipodocumento.Value, item.numerolote.Value);
                                    if (itemLoteAberto != null)
                                    {
                                        processarLote(itemLoteAberto, pTransacao, plog);
                                    }
                                }
                            }
                            else
                            {
                                cHint = string.Format("Retorno ao executar 'fnc_documentoeletronicolote_buscarlote': {0}.", item.mensagem);
                                plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ProcessarCTE", cHint, null, (int)Repositorio.Util.enuTipoDocumento.Cte, pGrupo, pEmpresa, pFilial);
                            }
                        }
                    } while (bLogSelectProcedure);

                    #region Retorno Pendente
                    cHint = string.Format("Processar Lote Retorno, Grupo: {0}, Empresa: {1}, Filial: {2}.", pGrupo, pEmpresa, pFilial);
                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Trace, this.ToString() + ".ProcessarCTE", cHint, null, (int)Repositorio.Util.enuTipoDocumento.Cte, pGrupo, pEmpresa, pFilial);

                    // Return phase: lots in Transmitido status are checked for their processing
                    // result, using the same filters as the send phase.
                    if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                    {
                        lstLoteAberto = IORepositorioLote.BuscarLoteTipoInclusao( ((int)Repositorio.Util.enuTipoDocumento.Cte), pGrupo, pEmpresa, pFilial, ParametroSistema.TipoInclusaoCTe, (int)enuStatusLote.Transmitido, dtInclusaoFiltro).ToList();
                    }
                    else
                    {
                        lstLoteAberto = IORepositorioLote.Get(x => x.situacao == (int)enuStatusLote.Transmitido && x.tipodocumento == ((int)Repositorio.Util.enuTipoDocumento.Cte) && x.grupo == pGrupo && x.empresa == pEmpresa && x.filial == pFilial && x.dtinc >= dtInclusaoFiltro && x.qtdtentativatransmissao < 3)
                                                     .OrderBy(x => x.filial)
                                                    .ThenBy(x => x.unidade)
                                                    .ToList();
                    }
                    foreach (var item in lstLoteAberto)
                    {
                        processarRetornoEnvioLote(item, IOEmpresaConfiguracao, pTransacao, plog, true);
                    }
                    #endregion
                }
                #endregion
            }
            catch (System.Exception erro)
            {
                // An exception in any phase abandons the remaining phases for this branch; they
                // run again on the next dispatcher pass.
                plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ProcessarCTE", erro, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Keeps the thread registry current. A null log means silent mode, which is used during
        /// shutdown.
        /// </summary>
        private void RemoveThreadListaCTe(Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {
                // Iterates over a copy so entries can be removed from the list inside the loop.
                foreach (var item in ControleExecucaoThreadCTe.ToList())
                {
                    // Finished threads are removed, which frees their group key for rescheduling.
                    if (item.thrd.IsAlive == false)
                    {
                        if(plog != null)
                        {
                            plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThreadCTe", item.processo, item.controle, null, null, null, null, null, null, null, null, "REMOVIDO", null, null, null, null);
                        }
                        ControleExecucaoThreadCTe.Remove(item);
                    }
                    else if(bNonStop == false)
                    {
                        item.thrd.Join();
                        ControleExecucaoThreadCTe.Remove(item);
                    }
                }
            }
            catch (System.Exception erro)
            {
                // Errors during cleanup are logged only when a log is supplied; during shutdown
                // they are swallowed.
                if (plog != null)
                {
                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, "ControleExecucaoThreadCTe", null, null, null, null, null, null, null, null, null, null, null, null, null, null, erro, ProcessamentoDocumentoEletronico.EventoWindowsLog, ProcessamentoDocumentoEletronico.EventoWindowsFonte);
                }
            }
        }
        #endregion

        #region CTe - AguardandoProcessamento

        /// <summary>
        /// Polling loop for CTe awaiting processing, with the same per-pass transaction and log
        /// pattern as the dispatcher. The work runs inline on this thread rather than being spread
        /// over per-branch threads.
        /// </summary>
        private void ThreadCTE_AguardandoProcessamento()
        {
            try
            {
                while (bNonStop)
                {
                    using (Transacao IOTransacao = new Transacao())
                    {
                        var plog = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, IOTransacao.getContext());
                        IOTransacao.SetProcedureLog(plog.GravaLog);

                        ProcessarCTE_AguardandoProcessamento(IOTransacao, plog);
                    }
                    // As in the dispatcher, the switch is read after the pass, so one pass runs
                    // even when the feature is off.
                    if (ParametroSistema.processarCTeAguardandoProcessamento == false)
                    {
                        break;
                    }
                    if (bNonStop)
                    {
                        // Uses its own interval setting, so this loop can run more or less often
                        // than the main CTe dispatcher.
                        Thread.Sleep(this.BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoCTeAguardandoProcessamento));
                    }
                }
            }
            catch (System.Exception erro)
            {
                // An exception ends this loop for good; it is recorded in the Windows event log.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, erro);
            }
        }

        #endregion


    }

}
