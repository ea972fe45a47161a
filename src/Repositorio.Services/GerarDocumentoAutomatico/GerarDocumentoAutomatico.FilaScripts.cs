/*
 * Runs two background jobs of the partial class GerarDocumentoAutomatico, both driven by the
 * shared bNonStop flag and the ParametroSistema settings. The collection job loops over rows of
 * gerarcoletaautomatico with situacao 1. For each row it calls fnc_coleta_processar_importarxml
 * and writes the outcome back to the row. The script-queue job reads pending filaexecucaoscript
 * rows and groups them by identificadorthread. It starts one worker thread per group, tracked in
 * ControleExecucaoThreadFilaScripts, and each worker runs its group's scripts process by process
 * in ordemexecucao order, with retries and blocking of later scripts.
 */
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Repositorio.Util;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.FensaBex.FilaScripts;
// usings adicionais
using Repositorio.DAL.Repositorios;
using System.Linq;



namespace Repositorio.Services.GerarDocumentoAutomatico
{
    public partial class GerarDocumentoAutomatico
    {
        // atributos de funcionamento do documento eletronico
        string cUrlWebService;

        DateTime dtHoraCarregamentoParametro = Convert.ToDateTime("01/01/2000");
        /// <summary>
        /// Must be assigned before either Executar method is called, because both loops and
        /// ProcessarColetaXMLRecebido read its flags, intervals and day window without a null
        /// check.
        /// </summary>
        public Repositorio.Services.Maintenance.FensaBex ParametroSistema = null;

        // METODO COLETA XML RECEBIDO
        public void ExecutarProcedimentoColetaXMLRecebido()
        {
            // Any exception that escapes this try ends the collection loop for good and is only
            // written to the Windows event log, so the job does not restart itself.
            try
            {
                // cria transação e inicializa o log
                using (Transacao Transacao = new Transacao())
                {
                    // The logger writes through the same context as the transaction, and the next
                    // line registers its GravaLog as the transaction's log procedure, so both
                    // share one database context.
                    Repositorio.Services.Maintenance.LogIncluir Gravalog = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, Transacao.getContext());
                    Transacao.SetProcedureLog(Gravalog.GravaLog);

                    // One Transacao is created before the loop and spans every round of
                    // collection. The script queue below creates a new one each round instead.
                    while (bNonStop)
                    {

                        // executa rodada de execucão da thread.
                        ProcessarColetaXMLRecebido(Transacao, Gravalog);
                        // espera para executar novamente.
                        if (!ParametroSistema.HabilitarGerarColetaAutomatico)
                            break;
                        
                        // Checks the stop flag again after a round, so the thread skips the sleep
                        // when a stop was requested while the round ran.
                        if(bNonStop)
                            Thread.Sleep(this.BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoGerarColetaAutomatico));
                    }
                }
            }
            catch (Exception err)
            {
                // grava evento de erro para o windows.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, err);
            }

        }




        /// <summary>
        /// Handles one round: it reads the eligible rows once, then processes, updates and saves
        /// each row on its own. Failures are logged per row or for the whole round rather than
        /// thrown to the caller.
        /// </summary>
        private void ProcessarColetaXMLRecebido(Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            // Catches failures outside the per-row try, such as opening the repository or running
            // the query, so the caller's loop keeps running.
            try
            {
                using (gerarcoletaautomaticoRepositorio r_gerarcoleta = new gerarcoletaautomaticoRepositorio(pTransacao.getContext()))
                {
                    // Only rows included within the configured window are eligible. With
                    // DiaAnteriorGerarDocumento = 5, a round at 10:00 accepts rows whose dtinc is
                    // at or after 10:00 five days earlier.
                    DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorGerarDocumento);

                    // The list is materialized with ToList and ordered by id before the loop.
                    // Status changes saved during the loop therefore do not alter what this round
                    // iterates.
                    foreach (gerarcoletaautomatico scriptatual in r_gerarcoleta.Get(x => x.situacao == 1 && x.dtinc >= dtInclusaoFiltro).OrderBy(x => x.id).ToList())
                    {
                        // Per-row try: if a row fails before SaveAll, it keeps situacao 1 and is
                        // tried again in later rounds while it is still inside the day window.
                        try
                        {
                            // execução SP coleta.
                            using (fnc_coleta_processar_importarxmlFuncao coletafunc = new fnc_coleta_processar_importarxmlFuncao(pTransacao.getContext()))
                            {

                                // executar a coleta
                                fnc_coleta_processar_importarxml resultExec1 = coletafunc.Executar(
                                scriptatual.grupo
                                , scriptatual.empresa
                                , scriptatual.filial
                                , scriptatual.unidade
                                , scriptatual.chaveacesso
                                , scriptatual.codigousuario
                                , scriptatual.id
                                );

                                // gravar retorno
                                if (resultExec1.erro)
                                {
                                    // The message repeats all seven arguments passed to the
                                    // function, followed by the function's own message on a new
                                    // line, so the log entry shows exactly which call failed.
                                    string cRetExecuta = String.Format("Retorno método \"fnc_coleta_processar_importarxml\" paramêtros({0},{1},{2},{3},{4},{5},{6}): ", scriptatual.grupo,
                                    scriptatual.empresa,
                                    scriptatual.filial,
                                    scriptatual.unidade,
                                    scriptatual.chaveacesso,
                                    scriptatual.codigousuario,
                                    scriptatual.id)
                                    + Environment.NewLine + resultExec1.mensagem;
                                    // A reported error from the function is logged as a Warning
                                    // with the row id and chaveacesso. Only thrown exceptions are
                                    // logged as Error.
                                    plog.GravarLog(
                                    enuTipoLog.Warning,
                                    this.ToString() + ".ProcessarColetaXMLRecebido.item",
                                    cRetExecuta,
                                    resultExec1.exceptioncontext,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    null,
                                    scriptatual.id,
                                    null,
                                    null,
                                    scriptatual.chaveacesso
                                    );
                                }

                                // atualizar situação
                                gerarcoletaautomatico update_coleta = r_gerarcoleta.Find(scriptatual.id);
                                // The outcome is decided in three cases. No error gives situacao
                                // 2. An error without a returned numero gives situacao 3 and keeps
                                // the message. An error with a numero also gives situacao 2 and
                                // keeps the message.
                                if (!resultExec1.erro)
                                {
                                    update_coleta.situacao = 2;
                                }
                                else
                                {
                                    // With no document number back, the row is closed as situacao
                                    // 3 and is no longer selected, since only situacao 1 rows are
                                    // read.
                                    if (!resultExec1.numero.HasValue)
                                    {
                                        update_coleta.situacao = 3;
                                        update_coleta.mensagemretorno = String.Format("Retorno método \"fnc_coleta_processar_importarxml\" paramêtros({0},{1},{2},{3},{4},{5},{6}): ", scriptatual.grupo,
                                        scriptatual.empresa,
                                        scriptatual.filial,
                                        scriptatual.unidade,
                                        scriptatual.chaveacesso,
                                        scriptatual.codigousuario,
                                        scriptatual.id)
                                        + Environment.NewLine + resultExec1.mensagem;
                                    }
                                    else
                                    {
                                        // With an error but a number returned, the row is still
                                        // treated as done (situacao 2), and the message is kept in
                                        // mensagemretorno.
                                        update_coleta.situacao = 2;
                                        update_coleta.mensagemretorno = String.Format("Retorno método \"fnc_coleta_processar_importarxml\" paramêtros({0},{1},{2},{3},{4},{5},{6}): ", scriptatual.grupo,
                                        scriptatual.empresa,
                                        scriptatual.filial,
                                        scriptatual.unidade,
                                        scriptatual.chaveacesso,
                                        scriptatual.codigousuario,
                                        scriptatual.id)
                                        + Environment.NewLine + resultExec1.mensagem;
                                    }
                                }
                                // caso o processo de coleta não tenha erro, apagar mensagem.
                                if (!resultExec1.erro)
                                    update_coleta.mensagemretorno = null;

                                // The presence of numero is taken to mean that every other
                                // returned identifier is filled. If any of them is null, .Value
                                // throws InvalidOperationException, the per-row catch logs it, and
                                // the update is not saved.
                                if (resultExec1.numero.HasValue)
                                {
                                    update_coleta.acaoexecutada = resultExec1.acaoexecutada.Value;
                                    update_coleta.grupocoleta = resultExec1.grupo.Value;
                                    update_coleta.empresacoleta = resultExec1.empresa.Value;
                                    update_coleta.filialcoleta = resultExec1.filial.Value;
                                    update_coleta.unidadecoleta = resultExec1.unidade.Value;
                                    update_coleta.diferenciadornumerocoleta = resultExec1.diferenciadornumero.Value;
                                    update_coleta.seriecoleta = resultExec1.serie.Value;
                                    update_coleta.numerocoleta = resultExec1.numero.Value;
                                }

                                // dtprocessado is set on every path that reaches the save, whether
                                // the function succeeded or reported an error.
                                update_coleta.dtprocessado = DateTime.Now;
                                // Only the columns named here are passed to the update. Any new
                                // field set on update_coleta has to be added to this list as well.
                                r_gerarcoleta.Atualizar(update_coleta, "situacao", "mensagemretorno", "acaoexecutada", "grupocoleta", "empresacoleta", "filialcoleta", "unidadecoleta", "diferenciadornumerocoleta", "seriecoleta", "numerocoleta","dtprocessado");
                                // Saves after each row instead of once per round, so rows already
                                // handled keep their new status even if a later row fails.
                                r_gerarcoleta.SaveAll();
                            }

                        }
                        catch (Exception err)
                        {
                            // Logged with the row id and chaveacesso and the exception itself,
                            // also passing the Windows event log names.
                            plog.GravarLog(
                            enuTipoLog.Error,
                            this.ToString() + ".ProcessarColetaXMLRecebido.Item",
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            scriptatual.id,
                            null,
                            null,
                            scriptatual.chaveacesso,
                            null,
                            err,
                            EventoWindowsLog,
                            EventoWindowsFonte
                            );
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Round-level failure: no row identifiers are available here, so only the
                // exception and the method name are recorded.
                plog.GravarLog(
                enuTipoLog.Error,
                this.ToString() + ".ProcessarColetaXMLRecebido",
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                err,
                EventoWindowsLog,
                EventoWindowsFonte
                );
            }
        }


        // METODO FILA DE SCRIPTS 
        public void ExecutarProcedimentoFilaScripts()
        {


            // identificador da thread por agrupamento de scripts
            string cIdentificadorThread = "";
            // Any exception that escapes this try ends the monitoring loop and is written to the
            // Windows event log. Worker threads that were already started keep running on their
            // own.
            try
            {
                // laco de monitoramento.
                while (bNonStop)
                {
                    // cria transação e inicializa o log
                    using (Transacao Transacao = new Transacao())
                    {
                        // Unlike the collection job, a new Transacao and logger are created for
                        // every round, and each is disposed when the round ends.
                        Repositorio.Services.Maintenance.LogIncluir Gravalog = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, Transacao.getContext());
                        Transacao.SetProcedureLog(Gravalog.GravaLog);

                        // obtem a lista de thread que estão no controle, caso a thread já tenha acabado, removo da lista de controle.
                        this.RemoveThreadListaFilaScripts(Gravalog);

                        // This repository only reads the pending list. Each worker thread updates
                        // rows through its own transaction.
                        using (filaexecucaoscriptRepositorio r_filaexecucaoscript = new filaexecucaoscriptRepositorio(Transacao.getContext()))
                        {
                            // The window here is fixed at three days before now and is compared
                            // with dtprocessar. It is not taken from ParametroSistema like the
                            // collection window.
                            DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-3);
                            var ListaScriptsPendentes = r_filaexecucaoscript.Get(x => x.situacao == 1 && x.dtprocessar >= dtInclusaoFiltro).OrderBy(x => x.id).ToList();
                            // When nothing is pending, the round does nothing more than the thread
                            // cleanup done before it.
                            if (ListaScriptsPendentes.Count() > 0)
                            {
                                // Groups pending scripts by identificadorthread. Each group
                                // becomes the work list for one worker thread, and GroupBy keeps
                                // the id order of the source list within each group.
                                var listScriptsGroup = (
                                    from x in ListaScriptsPendentes
                                    group x by new { x.identificadorthread }

                                    into y
                                    select new
                                    {
                                        IdentificadorThread = y.Key.identificadorthread,
                                        listaProcessos = y.ToList()
                                    }
                                    ).ToList();

                                foreach (var item in listScriptsGroup)
                                {
                                    try
                                    {
                                        // String.Format turns a null identificadorthread into an
                                        // empty string, so null-identifier scripts share the
                                        // control key "".
                                        cIdentificadorThread = String.Format("{0}", item.IdentificadorThread);

                                        // A group is skipped while a thread with the same key is
                                        // still registered. Its scripts stay pending and are read
                                        // again in a later round after the old thread has been
                                        // removed.
                                        if (ControleExecucaoThreadFilaScripts.Where(x => x.controle == cIdentificadorThread).FirstOrDefault() == null)
                                        {
                                            // criar thread nova
                                            ControleEmissao novacontrol = new ControleEmissao();
                                            novacontrol.processo = "FILASCRIPTS";
                                            novacontrol.controle = cIdentificadorThread;
                                            novacontrol.dtexecucao = DateTime.Now;
                                            // The worker receives the snapshot list of this round
                                            // only. Scripts queued later for the same identifier
                                            // wait for a later round.
                                            novacontrol.thrd = new Thread(() => ThreadFilaScripts(novacontrol.controle, item.listaProcessos));
                                            novacontrol.thrd.Start();
                                            // The control entry is added after the thread starts,
                                            // and it is what keeps the next rounds from starting a
                                            // second thread for the same key.
                                            this.ControleExecucaoThreadFilaScripts.Add(novacontrol);

                                            // Debug entry recording the process name, control key
                                            // and "ADICIONADO" for each thread started.
                                            Gravalog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadFilaScripts", novacontrol.processo, novacontrol.controle, null, null, null, null, null, null, null, null, "ADICIONADO", null, null);
                                        }
                                    }
                                    catch { }

                                }
                            }

                        }
                    }
                    // espera para executar novamente.
                    if (!ParametroSistema.HabilitarFilaProcessamentoFilaScripts)
                        break;
                    
                    // Skips the sleep when a stop was requested during the round.
                    if(bNonStop)
                        Thread.Sleep(this.BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoFilaScripts));
                }
                // Runs only when the loop ended because bNonStop became false. When the job is
                // disabled through the parameter instead, the loop breaks with bNonStop still
                // true, and this cleanup is skipped.
                if (!bNonStop)
                    RemoveThreadListaFilaScripts(null);
            }
            catch (Exception err)
            {
                // grava evento de erro para o windows.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, err);
            }

        }

        // thread de execucao da fila de scripts.
        private void ThreadFilaScripts(string pIdentificadorThread, List<filaexecucaoscript> pFilaExecucaoScript)
        {
            // Entry point of each worker thread. It opens its own Transacao and logger, separate
            // from the monitoring loop, and ends when its snapshot list has been processed once.
            try
            {
                // cria transação e inicializa o log
                using (Transacao Transacao = new Transacao())
                {
                    Repositorio.Services.Maintenance.LogIncluir Gravalog = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, Transacao.getContext());
                    Transacao.SetProcedureLog(Gravalog.GravaLog);

                    // executa rodada de execucão da thread.
                    ProcessarFilaScripts(pIdentificadorThread, pFilaExecucaoScript, Transacao, Gravalog);
                }
            }
            catch (Exception err)
            {
                // grava evento de erro para o windows.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, err);
            }
        }

        /// <summary>
        /// Runs the worker's snapshot once. Scripts that fail without exhausting their attempts
        /// stay pending and are picked up again by a later thread for the same identifier.
        /// </summary>
        private void ProcessarFilaScripts(string pIdentificadorThread, List<filaexecucaoscript> pFilaExecucaoScript, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {
                //Agrupar scripts por processo
                var listAgrupados = (from x in pFilaExecucaoScript
                                     group x by new { x.idprocesso }

                           into y
                                     select new
                                     {
                                         // Within one thread's list, scripts are split by
                                         // idprocesso, and each process is run as its own ordered
                                         // sequence.
                                         IdProcesso = y.Key.idprocesso,
                                         listDoc = y.ToList()
                                     }
                           ).ToList();

                foreach (var item in listAgrupados)
                {
                    // Per-process try, so an exception in one process does not stop the other
                    // processes in this thread.
                    try
                    {


                        // Example: a process with ordemexecucao 1, 2 and 3, where script 2 fails
                        // and has bloquearproximo = 1. processarScript returns false, so script 3
                        // is not run in this pass.
                        foreach (filaexecucaoscript scriptatual in item.listDoc.OrderBy(x => x.ordemexecucao))
                        {
                            if (!this.processarScript(pIdentificadorThread, scriptatual, pTransacao, plog))
                                break;
                        }
                    }
                    catch (Exception err)
                    {
                        plog.GravarLog(
                        enuTipoLog.Error,
                        this.ToString() + ".ProcessarFilaScripts",
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        pIdentificadorThread,
                        null,
                        null,
                        item.IdProcesso,
                        err,
                        EventoWindowsLog,
                        EventoWindowsFonte
                        );
                    }
                }
            }
            catch (Exception err)
            {
                plog.GravarLog(
                enuTipoLog.Error,
                this.ToString() + ".ProcessarFilaScripts",
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                pIdentificadorThread,
                null,
                null,
                null,
                err,
                EventoWindowsLog,
                EventoWindowsFonte
                );
            }
        }

        /// <summary>
        /// Runs one script and records its result. It returns false when the caller should stop
        /// running later scripts of the same process, either because an earlier script is blocked
        /// or because this script failed with bloquearproximo = 1.
        /// </summary>
        private bool processarScript(string pIdentificadorThread, filaexecucaoscript pScript, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            bool bContinuaProcesso = true;
            try
            {
                // The blocking check queries the database rather than the snapshot, so it sees
                // failures recorded by earlier rounds and by other threads.
                using (filaexecucaoscriptRepositorio r_filaexecucao = new filaexecucaoscriptRepositorio(pTransacao.getContext()))
                {
                    // verifica se existe script's bloqueados anteriores ao item atual para o processo atual, caso encontre, não executar.
                    if (r_filaexecucao.Get(x => x.idprocesso == pScript.idprocesso && x.ordemexecucao < pScript.ordemexecucao && x.situacao == 3 && x.bloquearproximo == 1).FirstOrDefault() != null)
                    {
                        // A blocked script is left unchanged (situacao 1, no attempt counted). It
                        // keeps being skipped in each round for as long as the earlier blocking
                        // script stays at situacao 3.
                        bContinuaProcesso = false;
                        return bContinuaProcesso;
                    }

                    // The measured time covers only ExecutarSQLCommand, not the blocking check or
                    // the status update.
                    DateTime dtHrIni = DateTime.Now;
                    // execução statement
                    retExecutaScript result = r_filaexecucao.ExecutarSQLCommand(pScript.sqlcommand);
                    TimeSpan tmExec = (DateTime.Now - dtHrIni);

                    // em caso de erro, se o script bloqueia os próximos, interromper o processo
                    if (result.erro && pScript.bloquearproximo == 1)
                        bContinuaProcesso = false;

                    // The row is loaded again by id instead of reusing pScript from the snapshot,
                    // so the attempt counter starts from the value stored in the database.
                    filaexecucaoscript update_filaexecucaoscript = r_filaexecucao.Find(pScript.id);
                    if (result.erro)
                        update_filaexecucaoscript.tentativasrealizadas += 1;

                    if (result.erro)
                    {
                        // Example: with quantidadetentativas = 3, the first two failures raise
                        // tentativasrealizadas to 1 and 2, and the row stays at situacao 1 to be
                        // retried. The third failure reaches 3, which is not below 3, so the row
                        // moves to situacao 3.
                        if (update_filaexecucaoscript.tentativasrealizadas >= update_filaexecucaoscript.quantidadetentativas)
                            update_filaexecucaoscript.situacao = 3; // erro
                    }
                    else
                    {
                        update_filaexecucaoscript.situacao = 2; // concluido
                    }

                    // tempoexecucao and dtexecucao are recorded on both success and failure.
                    update_filaexecucaoscript.tempoexecucao = tmExec;
                    update_filaexecucaoscript.dtexecucao = DateTime.Now;

                    r_filaexecucao.Atualizar(update_filaexecucaoscript, "tempoexecucao", "situacao", "tentativasrealizadas", "dtexecucao");
                    r_filaexecucao.SaveAll();

                    // The failure message is logged after the status is saved, through
                    // GravaLogFilaScripts with the script id and no exception.
                    if (result.erro)
                        this.GravaLogFilaScripts(pScript.id, result.mensagem, plog,null);
                }
            }
            catch (Exception err)
            {
                // Exceptions thrown while checking, running or saving land here. They are logged
                // with the script id, the thread key and the process id.
                plog.GravarLog(
                enuTipoLog.Error,
                this.ToString() + ".ProcessarFilaScripts",
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                null,
                pScript.id,
                pIdentificadorThread,
                null,
                null,
                pScript.idprocesso,
                err,
                EventoWindowsLog,
                EventoWindowsFonte
                );

                // Applies the same blocking rule as a reported error, so a thrown exception also
                // stops the later scripts of the process when bloquearproximo = 1.
                if (pScript.bloquearproximo == 1)
                    bContinuaProcesso = false;

                // Uses a fresh repository to count the attempt, because the state of the first one
                // after the exception is not relied on. If this also fails, only the second
                // exception is logged.
                try
                {
                    using (filaexecucaoscriptRepositorio r_filaexecucao = new filaexecucaoscriptRepositorio(pTransacao.getContext()))
                    {
                        filaexecucaoscript update_filaexecucaoscript = r_filaexecucao.Find(pScript.id);
                        // Counts the attempt and applies the same limit as above, so scripts that
                        // keep throwing also reach situacao 3 after quantidadetentativas attempts.
                        update_filaexecucaoscript.tentativasrealizadas += 1;
                        if (update_filaexecucaoscript.tentativasrealizadas >= update_filaexecucaoscript.quantidadetentativas)
                            update_filaexecucaoscript.situacao = 3; // erro

                        update_filaexecucaoscript.dtexecucao = DateTime.Now;
                        // tempoexecucao is not among the updated columns on this path, so it keeps
                        // its previous value.
                        r_filaexecucao.Atualizar(update_filaexecucaoscript, "situacao", "tentativasrealizadas", "dtexecucao");
                        r_filaexecucao.SaveAll();
                    }

                    var msgerr = "Processo Abortado: Ocorreu um erro ao executar o script.";
                    this.GravaLogFilaScripts(pScript.id, msgerr, plog,err);
                }
                catch (Exception err1)
                {
                    // Last resort when the failure could not be recorded on the row. The script
                    // then keeps its old attempt count and status.
                    plog.GravarLog(
                    enuTipoLog.Error,
                    this.ToString() + ".ProcessarFilaScripts",
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    pScript.id,
                    pIdentificadorThread,
                    null,
                    null,
                    pScript.idprocesso,
                    err1,
                    EventoWindowsLog,
                    EventoWindowsFonte
                    );
                }
            }
            // true means the caller can go on to the next script of the same process.
            return bContinuaProcesso;
        }

    }

}
