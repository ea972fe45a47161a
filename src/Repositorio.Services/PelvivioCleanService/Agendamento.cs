/*
 * Runs scheduled batch deletion of old rows from database tables. Each call to
 * ExecutarProcedimento is one polling pass. It loads the service parameters, or reloads them once
 * they are old enough, and records the service's last execution. It then drops finished threads
 * from ControleExecucaoThread and reads the active schedules. For each schedule whose weekday flag
 * is set and whose time window is open, or opens within 30 minutes, it starts one worker thread.
 * That thread waits for the window to open, deletes in batches until a batch removes nothing or
 * the window closes, and can then run VACUUM and REINDEX. ControleExecucaoThread is touched only
 * by ExecutarProcedimento and RemoveThreadLista, never by worker threads, and it keeps each
 * schedule sequence to one live thread.
 */
using System;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using Repositorio.Util;
using System.Linq;

namespace Repositorio.Services.PelvivioCleanService
{
    /// <summary>
    /// The same instance must be kept across polling passes, because both the parameter cache and
    /// the thread list live in its fields.
    /// </summary>
    public class Agendamento
    {
        /// <summary>
        /// Time the parameters were last loaded or reloaded, measured against
        /// TempoPadraoParametrosRecarregar minutes. It stays at DateTime.MinValue until the first
        /// load in ExecutarProcedimento.
        /// </summary>
        DateTime dtHoraCarregamentoParametro;
        /// <summary>
        /// Null until the first pass loads it. If it is assigned from outside,
        /// dtHoraCarregamentoParametro is still DateTime.MinValue, so the next pass sees a huge
        /// elapsed time and reloads at once.
        /// </summary>
        public CleanService ParametroSistema;
        /// <summary>
        /// One entry per started worker thread. processo is always "CLEAN" here and controle is the
        /// schedule sequence as text, and together they form the key checked before another thread
        /// is started.
        /// </summary>
        private class ControleEmissao
        {
            public string processo { get; set; }
            public string controle { get; set; }
            public DateTime dtexecucao { get; set; }
            public Thread thrd { get; set; }
        }
        /// <summary>
        /// Threads started by earlier passes. An entry stays here until RemoveThreadLista finds its
        /// thread no longer alive.
        /// </summary>
        private List<ControleEmissao> ControleExecucaoThread = new List<ControleEmissao>();

        private static string EventoWindowsLog = "CleanService";
        private static string EventoWindowsFonte = "ServicoLimpeza";

        /// <summary>
        /// One polling pass, meant to be called repeatedly; every exception is caught here or in
        /// the inner handlers, so nothing reaches the caller.
        /// </summary>
        public void ExecutarProcedimento()
        {
            string sMensagem = "";
            try
            {
                // This transaction serves parameter loading, the last-execution update and the
                // schedule query. Worker threads open their own.
                using (Transacao trans = new Transacao())
                {
                    LogIncluir log = null;
                    // A failure while loading parameters or updating the last execution is logged,
                    // and the pass still goes on to scan schedules.
                    try
                    {
                        log = new LogIncluir(enuCodigoServico.CleanService, EventoWindowsLog, EventoWindowsFonte, trans.getContext());
                        trans.SetProcedureLog(log.GravaLog);
                        if (ParametroSistema == null)
                        {
                            ParametroSistema = new CleanService(EventoWindowsLog, EventoWindowsFonte, trans.getContext());
                            dtHoraCarregamentoParametro = DateTime.Now;
                        }
                        else
                        {
                            CultureInfo cult = new CultureInfo("pt-BR");
                            // Reload rule, for example with a value of 10: parameters loaded at
                            // 08:00 are reloaded on the first pass at or after 08:10.
                            if ((DateTime.Now - dtHoraCarregamentoParametro) >=
                                new TimeSpan(0, ParametroSistema.TempoPadraoParametrosRecarregar, 0))
                            {
                                //recarregar os parametros
                                ParametroSistema.CarregarParametros(trans.getContext());
                                dtHoraCarregamentoParametro = DateTime.Now;
                            }
                        }
                        new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(trans.getContext())
                            .Executar(ParametroSistema.CodigoServico);
                    }
                    catch (Exception ex)
                    {
                        log.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimento_ErroCarregarParametros", ex, true, EventoWindowsLog, EventoWindowsFonte);
                    }

                    // Pruning comes before the scan, so a sequence whose earlier thread has ended
                    // can get a new thread in this same pass.
                    RemoveThreadLista(log);
                    using (agendamentodelecaoregistroRepositorio repoagd = new agendamentodelecaoregistroRepositorio(trans.getContext()))
                    {
                        // Only rows with ativoinativo equal to Ativo.Ativo are read. The list is
                        // materialized before the loop starts threads.
                        foreach (agendamentodelecaoregistro agendamento in repoagd.Get(x => x.ativoinativo == (int)Ativo.Ativo).ToList())
                        {
                            sMensagem = $"Verificando agendamento de sequencia: {agendamento.sequencia}.";
                            log.GravarLog(enuTipoLog.Debug, this.ToString() + ".VerificarAgendamentos", sMensagem);
                            // Only the current weekday's flag is checked, and any value other than
                            // 1 skips the schedule for today.
                            if (DateTime.Now.DayOfWeek == DayOfWeek.Sunday && agendamento.executardomingo != 1)
                                continue;
                            if (DateTime.Now.DayOfWeek == DayOfWeek.Monday && agendamento.executarsegunda != 1)
                                continue;
                            if (DateTime.Now.DayOfWeek == DayOfWeek.Tuesday && agendamento.executarterca != 1)
                                continue;
                            if (DateTime.Now.DayOfWeek == DayOfWeek.Wednesday && agendamento.executarquarta != 1)
                                continue;
                            if (DateTime.Now.DayOfWeek == DayOfWeek.Thursday && agendamento.executarquinta != 1)
                                continue;
                            if (DateTime.Now.DayOfWeek == DayOfWeek.Friday && agendamento.executarsexta != 1)
                                continue;
                            if (DateTime.Now.DayOfWeek == DayOfWeek.Saturday && agendamento.executarsabado != 1)
                                continue;

                            {
                                CultureInfo objPtBr = new CultureInfo("pt-BR");
                                // Combines today's date with the time of day of hrexecucaoinicial
                                // by formatting as pt-BR text and parsing it back; the date part
                                // of the stored value is ignored. The two values below are built
                                // the same way for the end time and for today's midnight.
                                DateTime dtHrExecIni =
                                    Convert.ToDateTime(string.Concat(DateTime.Now.ToString("dd/MM/yyyy", objPtBr), " ",
                                        agendamento.hrexecucaoinicial.ToString("HH:mm:ss", objPtBr)), objPtBr);
                                DateTime dtHrExecFim =
                                    Convert.ToDateTime(string.Concat(DateTime.Now.ToString("dd/MM/yyyy", objPtBr), " ",
                                        agendamento.hrexecucaofinal.ToString("HH:mm:ss", objPtBr)), objPtBr);
                                DateTime dtHrIniDia =
                                    Convert.ToDateTime(
                                        string.Concat(DateTime.Now.ToString("dd/MM/yyyy", objPtBr), " 00:00:00"), objPtBr);
                                // Positive only while today's start time is still ahead of now.
                                TimeSpan diferenca = dtHrExecIni - DateTime.Now;
                                TimeSpan diferenca02 = dtHrExecFim - DateTime.Now;
                                bool bMontarThread = false;
                                TimeSpan tsParametro = new TimeSpan(0);
                                // Case 1: the start is strictly between now and 30 minutes from
                                // now. The thread starts at once and sleeps the difference. For
                                // example, at 01:45 with a 02:00 start, it sleeps 15 minutes. A
                                // start more than 30 minutes away waits for a later pass.
                                if (diferenca > new TimeSpan(0) &&
                                    diferenca < new TimeSpan(0, 30, 0))
                                {
                                    bMontarThread = true;
                                    tsParametro = diferenca;
                                }
                                else if (dtHrExecFim > dtHrExecIni)
                                {
                                    if (DateTime.Now >= dtHrExecIni &&
                                        DateTime.Now <= dtHrExecFim)
                                    {
                                        bMontarThread = true;
                                    }
                                }
                                else if ((DateTime.Now >= dtHrExecIni && DateTime.Now <= dtHrIniDia.AddDays(1)) ||
                                         (DateTime.Now >= dtHrIniDia && DateTime.Now <= dtHrExecFim))
                                {
                                    bMontarThread = true;
                                }

                                // A sequence that still has an entry in the list gets no second
                                // thread, even when the time rules match again on later passes.
                                if (bMontarThread &&
                                    ControleExecucaoThread.Where(
                                        x => x.processo == "CLEAN" && x.controle == agendamento.sequencia.ToString()).
                                        FirstOrDefault() == null)
                                {
                                    ControleEmissao controle = new ControleEmissao();
                                    controle.processo = "CLEAN";
                                    controle.controle = agendamento.sequencia.ToString();
                                    controle.dtexecucao = DateTime.Now;
                                    // agendamento and tsParametro are scoped to this loop
                                    // iteration, so each thread captures its own schedule and
                                    // wait.
                                    controle.thrd = new Thread(() => ThreadDeletarRegistro(agendamento, tsParametro));
                                    controle.thrd.Start();
                                    ControleExecucaoThread.Add(controle);
                                    log.GravarLog(enuTipoLog.Debug,"ControleExecucaoThread", controle.processo,
                                        controle.controle,
                                        null, null, null, null, null, null, null, null, "ADICIONADO", null,
                                        tsParametro.ToString());
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception the inner handlers do not catch ends the whole pass and goes to
                // the Windows event log.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }

        }

        /// <summary>
        /// Worker thread body. It opens its own transaction and log, sleeps pTempoEspera (zero when
        /// the window is already open) while holding that transaction, then runs the deletion loop.
        /// </summary>
        private void ThreadDeletarRegistro(agendamentodelecaoregistro pAgendamento, TimeSpan pTempoEspera)
        {
            Transacao trans = null;
            LogIncluir log = null;
            try
            {
                using (trans = new Transacao())
                {
                    log = new LogIncluir(enuCodigoServico.CleanService, EventoWindowsLog, EventoWindowsFonte, trans.getContext());
                    trans.SetProcedureLog(log.GravaLog);

                    Thread.Sleep(pTempoEspera);

                    ProcessarDeletarRegistro(pAgendamento, trans, log);
                }
            }
            catch (Exception ex)
            {
                // If the failure happened before the log existed, the error falls back to the
                // Windows event log.
                if (log == null)
                    EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
                else
                    log.GravarLog(enuTipoLog.Error, this.ToString() + ".DeletarRegistro", null, null,
                        null, null, null, null, null, null, null, null, null, null, null, null, ex);
            }
        }

        /// <summary>
        /// Deletes in repeated batches until the window's end or an empty batch, then runs the
        /// maintenance steps the schedule enables.
        /// </summary>
        private void ProcessarDeletarRegistro(agendamentodelecaoregistro pAgendamento, Transacao pTransacao, LogIncluir plog)
        {
            string sMensagem;
            try
            {
                bool estourarDeletarTabela = false;
                bool executarReindexVacuum = false;
                CultureInfo cult = new CultureInfo("pt-BR");
                sMensagem = string.Format("Inicio processo exclusão tabela {0}.", pAgendamento.nometabela);
                plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarDeletarRegistro", sMensagem,
                    null, null, null, null, null, null, null, null, pAgendamento.sequencia);
                DateTime dtHrFinal = Convert.ToDateTime(DateTime.Now.ToString("dd/MM/yyyy", cult) + " " + pAgendamento.hrexecucaofinal.ToString("HH:mm:ss", cult), cult);
                // Moves the end of a window that crosses midnight to tomorrow when today's end has
                // already passed. For 22:00–04:00 started at 22:00, the end becomes tomorrow at
                // 04:00. If the thread starts at 03:00, today's 04:00 is kept.
                if (pAgendamento.hrexecucaofinal.TimeOfDay < pAgendamento.hrexecucaoinicial.TimeOfDay && dtHrFinal < DateTime.Now)
                    dtHrFinal = dtHrFinal.AddDays(1);
                // The end time is checked only between batches, so a batch that starts just before
                // the end runs to completion.
                while (dtHrFinal - DateTime.Now > new TimeSpan(0) && estourarDeletarTabela == false)
                {
                    // The condition is rebuilt from the sequence on every iteration, not once per
                    // run.
                    fnc_agendamentodelecaoregistro_montarcondicao montar = new fnc_agendamentodelecaoregistro_montarcondicaoFuncao(pTransacao.getContext()).ExecuteProc("fnc_agendamentodelecaoregistro_montarcondicao", pAgendamento.sequencia.ToString()).FirstOrDefault();
                    // A failed condition stops the loop. Batches already deleted still count
                    // toward the maintenance step.
                    if (!montar.retorno)
                    {
                        sMensagem = string.Format("Ocorre um erro ao montar a condição para o agendamento de sequencia {0}, retorno: {1}.", pAgendamento.sequencia, montar.mensagem);
                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarDeletarRegistro", sMensagem,
                        null, null, null, null, null, null, null, null, pAgendamento.sequencia);
                        break;
                    }
                    // Doubles single quotes and slashes before the condition is logged and passed
                    // to the deletion. An empty result skips the log line but not the deletion.
                    string condicao = montar.condicao.Replace("'", "''").Replace("/", "//");
                    if (!string.IsNullOrEmpty(condicao))
                    {
                        sMensagem = string.Format("Condição montada com sucesso para o agendamento de sequencia {0}, condição: {1}.", pAgendamento.sequencia, condicao);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarDeletarRegistro", sMensagem,
                        null, null, null, null, null, null, null, null, pAgendamento.sequencia);
                    }
                    //chamar funcao Delecao Dinamica
                    fnc_delecaodinamica_registro resultadoFuncao =
                        new fnc_delecaodinamica_registroFuncao(pTransacao.getContext()).Executar(pAgendamento.nometabela,
                            pAgendamento.campodatafiltro, pAgendamento.qtddiapermanece,
                            pAgendamento.qtddelecaoregistro, condicao, true);
                    // A batch that deletes zero rows ends the loop after its result is logged. Any
                    // non-zero batch marks the table for maintenance.
                    if (resultadoFuncao.linhasafetadas == 0)
                    {
                        estourarDeletarTabela = true;
                    }
                    else
                    {
                        executarReindexVacuum = true;
                    }
                    // retorno only chooses the log level. A failed batch that reports affected
                    // rows does not stop the loop. The deleted count is read from mensagem.
                    if (resultadoFuncao.retorno)
                    {
                        sMensagem = string.Format("Os registros da tabela {0} foram excluidos com sucesso, total de registros excluídos: {1}.", pAgendamento.nometabela, resultadoFuncao.mensagem);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarDeletarRegistro", sMensagem,
                        null, null, null, null, null, null, null, null, pAgendamento.sequencia);
                    }
                    else
                    {
                        sMensagem = string.Format("Ocorre um erro ao tentar excluir os registros da tabela {0}, retorno: {1}.", pAgendamento.nometabela, resultadoFuncao.mensagem);
                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarDeletarRegistro", sMensagem,
                        null, null, null, null, null, null, null, null, pAgendamento.sequencia);
                    }
                    
                }
                // Maintenance runs only if some batch removed rows. The order is ANALYZE, then
                // FULL, then REINDEX, each enabled by its own flag equal to 1. Each step has its
                // own handler, so one failure does not skip the others.
                if (executarReindexVacuum)
                {
                    if (pAgendamento.executarvacuumanalyze == 1)
                    {
                        try
                        {
                            new fnc_delecaodinamica_registroFuncao(pTransacao.getContext()).ExecutarVacuumANALYZE(pAgendamento.nometabela);
                            sMensagem = string.Format("Executado VACUUM ANALYZE tabela {0}.", pAgendamento.nometabela);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarDeletarRegistro_VacuumAnalyze", sMensagem,
                            null, null, null, null, null, null, null, null, pAgendamento.sequencia);
                        }
                        catch (Exception ex)
                        {
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarDeletarRegistro_VacuumAnalyze", null, null,
                                null, null, null, null, null, null, null, null, null, null, null, null, ex);
                        }
                    }
                    if (pAgendamento.executarvacuumfull == 1)
                    {
                        try
                        {
                            new fnc_delecaodinamica_registroFuncao(pTransacao.getContext()).ExecutarVacuumFULL(pAgendamento.nometabela);
                            sMensagem = string.Format("Executado VACUUM FULL tabela {0}.", pAgendamento.nometabela);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarDeletarRegistro_VacuumFull", sMensagem,
                            null, null, null, null, null, null, null, null, pAgendamento.sequencia);
                        }
                        catch (Exception ex)
                        {
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarDeletarRegistro_VacuumFull", null, null,
                                null, null, null, null, null, null, null, null, null, null, null, null, ex);
                        }
                    }
                    if (pAgendamento.executarreindex == 1)
                    {
                        try
                        {
                            new fnc_delecaodinamica_registroFuncao(pTransacao.getContext()).ExecutarREINDEX(pAgendamento.nometabela);
                            sMensagem = string.Format("Executado REINDEX tabela {0}.", pAgendamento.nometabela);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarDeletarRegistro_Reindex", sMensagem,
                            null, null, null, null, null, null, null, null, pAgendamento.sequencia);
                        }
                        catch (Exception ex)
                        {
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarDeletarRegistro_Reindex", null, null,
                                null, null, null, null, null, null, null, null, null, null, null, null, ex);
                        }
                    }
                }
                
                // The end time is written with the invariant culture, unlike the pt-BR parsing
                // above.
                sMensagem = string.Format("Finalizando agendamento, sequencia: {0}, hora final: {1}.", pAgendamento.sequencia, pAgendamento.hrexecucaofinal.ToString("HH:mm:ss", CultureInfo.InvariantCulture));
                plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarDeletarRegistro", sMensagem,
                null, null, null, null, null, null, null, null, pAgendamento.sequencia);
            }
            catch (Exception ex)
            {
                // Any exception ends this schedule's processing for this thread. The error is
                // logged with the sequence.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarDeletarRegistro", null, null,
                                null, null, null, null, null, null, null, pAgendamento.sequencia, null, null, null, null, ex);
            }

        }
        /// <summary>
        /// Drops entries whose threads have finished, which lets their sequences be scheduled
        /// again.
        /// </summary>
        private void RemoveThreadLista(LogIncluir plog)
        {
            try
            {
                // Iterates a copy, because calling Remove on the list itself during enumeration
                // would throw InvalidOperationException.
                foreach (ControleEmissao controle in ControleExecucaoThread.ToList())
                {
                    if (controle.thrd.IsAlive == false)
                    {
                        plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", controle.processo, controle.controle, null, null, null, null, null, null, null, null, "REMOVIDO");
                        ControleExecucaoThread.Remove(controle);
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThread", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }
    }
}
