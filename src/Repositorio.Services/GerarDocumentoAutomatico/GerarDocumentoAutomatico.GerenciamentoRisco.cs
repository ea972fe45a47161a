/*
 * Sets and clears the service lock stamp (dtbloqueadoservico) on coletas, and runs the per-thread
 * loops that generate risk-management documents and MDFe for the automatic document monitor. Locks
 * are written through AtualizarColetaDtBloqueadoServico, where a null value releases the lock.
 * VerificarDataBloqueioColetaIndevida uses it to release locks older than ten minutes on coletas
 * included in the last twenty days. ThreadGerenciamentoRisco and ThreadMDFe each open their own
 * Transacao and LogIncluir, then call the matching Processar routine, which calls
 * GerarGerenciamentoRisco or GerarMDFeApartirColeta for each row. RemoveThreadLista prunes the
 * shared ControleExecucaoThread list, and when bNonStop is false it also waits for live threads to
 * end.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Collections.Generic;

namespace Repositorio.Services.GerarDocumentoAutomatico
{
    // Classe: GerarDocumentoAutomatico
    // Descrição: Serviço responsável por gerar documentos (Coleta Pré Conhecimento/Nota Fiscal de Serviço) automatico a partir do monitor de faturamento (gerardocumentoautomatico)
    public partial class GerarDocumentoAutomatico
    {
        // Função: VerificarDataBloqueioColetaIndevida(Transacao pTransacao, LogIncluir plog)
        // Descrição: verifica as coletas incluídas nos últimos 20 dias que estão bloqueadas pelo serviço há mais de 10 minutos e remove o bloqueio.
        private void VerificarDataBloqueioColetaIndevida(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // Two cutoffs are taken from the clock. For example, a run at 12:00 scans coletas
                // included in the last twenty days and releases any whose lock stamp is at or
                // before 11:50.
                var va = new
                {
                    dtInclusaoColeta = DateTime.Now.AddDays(-20),
                    dtAgora = DateTime.Now.AddMinutes(-10)
                };
                using (var coletaRep = new coletaRepositorio(pTransacao.getContext()))
                {
                    // The database filter only narrows the rows to locked, recent coletas, and the
                    // ten-minute age test is applied in memory. ToList fixes the set of rows
                    // before the loop saves updates on the same context.
                    foreach (var coleta in coletaRep.Get(x => x.dtbloqueadoservico != null && x.dtinc >= va.dtInclusaoColeta).ToList())
                    {
                        // The test is <=, so a lock stamped exactly ten minutes ago already counts
                        // as stale.
                        if (coleta.dtbloqueadoservico <= va.dtAgora)
                        {
                            // Passing null clears the lock. The coleta is looked up again by its
                            // seven-part key and saved on its own.
                            AtualizarColetaDtBloqueadoServico(coleta.grupo, coleta.empresa, coleta.filial, coleta.unidade, coleta.diferenciadornumero, coleta.serie, coleta.numero, null, pTransacao, plog);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only an error in the query itself ends the sweep here. Errors while updating one
                // coleta are caught inside AtualizarColetaDtBloqueadoServico, so the loop moves on
                // to the next coleta.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".VerificarDataBloqueioColetaIndevida", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        // Função: AtualizarDocumentoAutomaticoDtBloqueadoServico(gerardocumentoautomatico pGerarDocAut, DateTime? pDataBloqueadoServico, Transacao pTransacao, LogIncluir plog)
        // Descrição: Atualiza as coletas do documento automatico com a data do bloqueio do serviço.
        private void AtualizarDocumentoAutomaticoDtBloqueadoServico(gerardocumentoautomatico pGerarDocAut, DateTime? pDataBloqueadoServico, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // Only automatic documents of type Coleta get a lock stamp; any other
                // tipodocumento passes through with no update.
                if (pGerarDocAut.tipodocumento == (int)enuDocumentoAutomatico.Coleta)
                {//27 - Coleta
                    if (pGerarDocAut.agrupador == 1)
                    {//Aglutina várias coletas em apenas 1 documento gerado...
                        using (var gerDocAutColetaRepositorio = new gerardocumentoautomatico_coletaRepositorio(pTransacao.getContext()))
                        {
                            // Every coleta linked to this sequencia in
                            // gerardocumentoautomatico_coleta gets the same stamp. Each update
                            // saves separately and catches its own errors, so one failing coleta
                            // does not stop the rest.
                            foreach (var gerDocAutColeta in gerDocAutColetaRepositorio.Get(x => x.sequencia == pGerarDocAut.sequencia).ToList())
                            {
                                AtualizarColetaDtBloqueadoServico(gerDocAutColeta.grupo, gerDocAutColeta.empresa, gerDocAutColeta.filial, gerDocAutColeta.unidade, gerDocAutColeta.diferenciadornumero, gerDocAutColeta.serie, gerDocAutColeta.numero, pDataBloqueadoServico, pTransacao, plog);
                            }
                        }
                    }
                    else
                    {
                        // A single-coleta document carries the coleta key on itself. .Value throws
                        // InvalidOperationException when a key part is null, and that exception
                        // lands in the catch below.
                        AtualizarColetaDtBloqueadoServico(pGerarDocAut.grupo.Value, pGerarDocAut.empresa.Value, pGerarDocAut.filial.Value, pGerarDocAut.unidade.Value, pGerarDocAut.diferenciadornumero.Value, pGerarDocAut.serie.Value, pGerarDocAut.numero.Value, pDataBloqueadoServico, pTransacao, plog);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error goes to the general log with the document's key and sequencia, and
                // then to the automatic-emission log.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".AtualizarDocumentoAutomaticoDtBloqueadoServico", null, null, pGerarDocAut.tipodocumento, pGerarDocAut.grupo, pGerarDocAut.empresa, pGerarDocAut.filial, pGerarDocAut.unidade, pGerarDocAut.diferenciadornumero, pGerarDocAut.serie, (pGerarDocAut.numero == null ? (long?)null : pGerarDocAut.numero), null, null, null, pGerarDocAut.sequencia, ex, EventoWindowsLog, EventoWindowsFonte);
                // The per-document entry is recorded under routine ImportaComplemento and document
                // type Coleta, keyed by sequencia and the issuing user.
                plog.GravarLogDocumentoAutomatico((int)enuTipoLog.Error, ParametroSistema.CodigoServico, pGerarDocAut.sequencia, enuRotinaEmissaoAutomatica.ImportaComplemento, ToString() + ".AtualizarDocumentoAutomaticoDtBloqueadoServico", ex, pGerarDocAut.usuariocodigoemissor, (int?)enuDocumentoAutomatico.Coleta, pGerarDocAut.grupo.Value, pGerarDocAut.empresa.Value, pGerarDocAut.filial, pGerarDocAut.unidade, pGerarDocAut.diferenciadornumero, pGerarDocAut.serie, (pGerarDocAut.numero == null ? (long?)null : pGerarDocAut.numero), null, null);
            }
        }

        // Função: AtualizarColetaDtBloqueadoServico(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero, DateTime? pDataBloqueadoServico, Transacao pTransacao, LogIncluir plog)
        // Descrição: Atualiza coleta com a data do bloqueio do serviço. Null - Remove o bloqueio do serviço.
        private void AtualizarColetaDtBloqueadoServico(int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadorNumero, int pSerie, int pNumero, DateTime? pDataBloqueadoServico, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (var coletaRepositorio = new coletaRepositorio(pTransacao.getContext()))
                {
                    // Find takes the key in the order grupo, empresa, filial, unidade,
                    // diferenciadornumero, serie, numero.
                    var coletaEnt = coletaRepositorio.Find(pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero);
                    // A coleta that does not exist is skipped with no log entry.
                    if (coletaEnt != null)
                    {
                        coletaEnt.dtbloqueadoservico = pDataBloqueadoServico;
                        // Atualizar is given only the dtbloqueadoservico column, and SaveAll runs
                        // for each coleta, so every lock change is saved on its own.
                        coletaRepositorio.Atualizar(coletaEnt, "dtbloqueadoservico");
                        coletaRepositorio.SaveAll();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the coleta key and type Coleta and is not rethrown, so
                // callers that loop over several coletas keep going.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".AtualizarColetaDtBloqueadoServico", null, null, (int)enuDocumentoAutomatico.Coleta, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumero, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        // Função: RemoveThreadLista()
        // Descrição: Remove threads da lista
        public void RemoveThreadLista(LogIncluir plog)
        {
            try
            {
                // ToList iterates over a copy, so entries can be removed from the shared
                // ControleExecucaoThread list inside the loop.
                foreach (var cExec in ControleExecucaoThread.ToList())
                {
                    // Finished threads are always removed, with a debug entry marked REMOVIDO when
                    // a log is supplied.
                    if (cExec.thrd.IsAlive == false)
                    {
                        if (plog != null)
                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", cExec.processo, cExec.controle, null, null, null, null, null, null, null, null, "REMOVIDO", null, null, null, null, null, null);
                        ControleExecucaoThread.Remove(cExec);
                    }
                    else
                    {
                        // When bNonStop is false, live threads are taken out too. A thread in
                        // WaitSleepJoin is aborted first, and then Join blocks until the thread
                        // ends before it is removed.
                        if (!bNonStop)
                        {
                            if (cExec.thrd.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                                cExec.thrd.Abort();
                            cExec.thrd.Join();
                            ControleExecucaoThread.Remove(cExec);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // plog may be null when this is called, so both logging calls check it first.
                if (plog != null)
                    plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThread", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        // Função: ThreadGerenciamentoRisco()
        // Descrição: Instância separada para processamento nas threads
        public void ThreadGerenciamentoRisco(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico)
        {
            try
            {
                // Each worker thread builds and disposes its own Transacao, so its database
                // context and log are not shared with other threads.
                using (var transacao = new Transacao())
                {
                    var plog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());//Log interno em cada thread
                    // The thread's LogIncluir is registered as the transaction's logging callback
                    // before any processing starts.
                    transacao.SetProcedureLog(plog.GravaLog);
                    // The list is processed exactly as passed in; no filtering happens at this
                    // level.
                    ProcessarGerenciamentoRisco(pGrupo, pEmpresa, pFilial, pUnidade, pGerarDocumentoAutomatico, transacao, plog);
                }
            }
            catch (Exception ex)
            {
                // Errors here go to the Windows event log, because plog exists only inside the
                // using block.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        // Função: ProcessarGerenciamentoRisco(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico, Transacao pTransacao, LogIncluir plog)
        // Descrição: Rotina principal para geração do Gerenciamento de Risco
        public void ProcessarGerenciamentoRisco(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (var gerarDocumentoAutomaticoRepositorio = new gerardocumentoautomaticoRepositorio(pTransacao.getContext()))
                {
                    // Items run in list order. An exception thrown by GerarGerenciamentoRisco ends
                    // the loop and is logged with the grupo, empresa, filial and unidade.
                    foreach (var gerardocaut in pGerarDocumentoAutomatico)
                    {
                        GerarGerenciamentoRisco(gerardocaut, pTransacao, plog);
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarGerenciamentoRisco", null, null, null, pGrupo, pEmpresa, pFilial, pUnidade, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        // Função: ThreadMDFe()
        // Descrição: Instância separada para processamento nas threads
        private void ThreadMDFe(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico)
        {
            try
            {
                using (var transacao = new Transacao())
                {
                    // This is the same per-thread setup as ThreadGerenciamentoRisco, with a
                    // context and log that belong only to this thread.
                    LogIncluir plog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());//Log interno em cada thread
                    transacao.SetProcedureLog(plog.GravaLog);
                    // ProcessarMDFe selects its own rows by querying with the grupo, empresa,
                    // filial and unidade.
                    ProcessarMDFe(pGrupo, pEmpresa, pFilial, pUnidade, pGerarDocumentoAutomatico, transacao, plog);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        // Função: ProcessarMDFe(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico, Transacao pTransacao, LogIncluir plog)
        // Descrição: Rotina principal para geração do MDFe
        public void ProcessarMDFe(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico, Transacao pTransacao, LogIncluir plog)
        {
            string msg;

            try
            {
                // Rows included more than DiaAnteriorGerarDocumento days ago are ignored. For
                // example, with 7 only rows from the last seven days are considered.
                var dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorGerarDocumento);
                using (var gerarDocumentoAutomaticoRepositorio = new gerardocumentoautomaticoRepositorio(pTransacao.getContext()))
                {
                    // First pass: Coleta rows for this grupo, empresa, filial and unidade where
                    // gerarconhecimento or gerarnotafiscalservico is 2, gerarmanifesto is 2,
                    // gerarmdfe is 1 and dratevioi is 2, in ascending sequencia order.
                    foreach (var gerardocaut in gerarDocumentoAutomaticoRepositorio.Get(x => x.tipodocumento == (int)enuDocumentoAutomatico.Coleta && x.grupo == pGrupo && x.empresa == pEmpresa && x.filial == pFilial && x.unidade == pUnidade && (x.gerarconhecimento == 2 || x.gerarnotafiscalservico == 2) && x.gerarmanifesto == 2 && x.gerarmdfe == 1 && x.dratevioi == 2 && x.dtinc >= dtInclusaoFiltro).OrderBy(x => x.sequencia).ToList())
                    {
                        using (var gerarDocumentoAutomaticoManifestoRepositorio = new gerardocumentoautomatico_manifestoRepositorio(pTransacao.getContext()))
                        {
                            // An MDFe is generated only when no manifesto row linked to this
                            // sequencia has numero above 1000000.
                            if (gerarDocumentoAutomaticoManifestoRepositorio.Get(x => x.sequencia == gerardocaut.sequencia && x.numero > 1000000).FirstOrDefault() == null)
                            {
                                GerarMDFeApartirColeta(gerardocaut, pTransacao, plog);
                            }
                            else
                            {
                                // Otherwise the row is skipped. The coleta number goes into the
                                // message, which is written both as an Alerta in the general log
                                // and as an Error in the per-document log.
                                msg = $"Coleta número: {gerardocaut.numero}, Mensagem: Não é possível gerar o mdfe automaticamente pois existe manifesto gerado a partir desta coleta que não esta impresso.";
                                plog.GravarLog(enuTipoLog.Alerta, ToString() + ".ProcessarMDFe", msg, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, (gerardocaut.numero == null ? (long?)null : gerardocaut.numero), null, null, null, gerardocaut.sequencia, null, null, null);
                                plog.GravarLogDocumentoAutomatico((int)enuTipoLog.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.ImportaThreadMDFe, ToString() + ".ProcessarMDFe", msg, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, (gerardocaut.numero == null ? (long?)null : gerardocaut.numero), null, null);
                            }
                        }
                    }

                    // Second pass: Coleta or type 200 rows where gerartransporte is 2, gerarmdfe
                    // is 1 and dratevioi is 1. These go straight to GerarMDFeApartirColeta without
                    // the manifesto check.
                    foreach (gerardocumentoautomatico gerardocaut in gerarDocumentoAutomaticoRepositorio.Get(x => (x.tipodocumento == (int)enuDocumentoAutomatico.Coleta || x.tipodocumento == 200) && x.grupo == pGrupo && x.empresa == pEmpresa && x.filial == pFilial && x.unidade == pUnidade && x.gerartransporte == 2 && x.gerarmdfe == 1 && x.dratevioi == 1 && x.dtinc >= dtInclusaoFiltro).OrderBy(x => x.sequencia).ToList())
                    {
                        GerarMDFeApartirColeta(gerardocaut, pTransacao, plog);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception in either pass ends the whole routine for this grupo, empresa,
                // filial and unidade and is logged with that key.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarMDFe", null, null, null, pGrupo, pEmpresa, pFilial, pUnidade, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }
    }
}
