/*
 * Runs one pass of the detailed audit service inside a database transaction. It first loads the
 * service parameters, or reloads them after a set interval, and records the service's last run.
 * When the system version read from the database differs from the stored one, it updates the
 * control table structure and saves the new version. It then refreshes the audit schema of each
 * control row flagged as modified. Last, if the optional daily time window allows, it generates
 * audit detail for each active table, either inline in the shared transaction or on one background
 * thread per table. Parameters, their load time and the list of started threads live on the
 * instance, so repeated calls on the same object reuse them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System.Globalization;

namespace Repositorio.Services.PelvivioAuditoria
{
    public class Auditoria_Detalhada
    {
        /// <summary>
        /// Event log name and source, passed both to LogIncluir and to direct Windows event log
        /// writes.
        /// </summary>
        private static string EventoWindowsLog = "PelvivioAuditoria";
        private static string EventoWindowsFonte = "ServicoGerarAuditoriaDetalhada";
        /// <summary>
        /// Moment the parameters were last loaded; it stays DateTime.MinValue until the first load.
        /// </summary>
        private DateTime dtHoraCarregamentoParametro;
        /// <summary>
        /// A null value makes the next call load it from the database. If it is assigned from
        /// outside, dtHoraCarregamentoParametro is still MinValue, so the first call reloads it at
        /// once.
        /// </summary>
        public Maintenance.AvaAuditoria ParametroSistema;

        public void ExecutarProcedimento()
        {
            try
            {
                using (Transacao Transacao = new Transacao())
                {
                    LogIncluir log = null;
                    try
                    {
                        log = new LogIncluir(enuCodigoServico.AvaAuditoria, EventoWindowsLog, EventoWindowsFonte, Transacao.getContext());
                        // Routes the transaction's procedure messages into the same service log.
                        Transacao.SetProcedureLog(new Action<string>(log.GravaLog));

                        if (ParametroSistema == null)
                        {
                            ParametroSistema = new Maintenance.AvaAuditoria(EventoWindowsLog, EventoWindowsFonte, Transacao.getContext());
                            dtHoraCarregamentoParametro = DateTime.Now;
                        }
                        else
                        {
                            System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("pt-BR");
                            // Reload happens once the elapsed time reaches
                            // TempoPadraoParametrosRecarregar minutes. For example, with 10
                            // minutes and a load at 08:00, a call at 08:09 keeps the values and a
                            // call at 08:10 reloads them.
                            if (DateTime.Now - dtHoraCarregamentoParametro >= new TimeSpan(0, ParametroSistema.TempoPadraoParametrosRecarregar, 0))
                            {
                                ParametroSistema.CarregarParametros(Transacao.getContext());
                                dtHoraCarregamentoParametro = DateTime.Now;
                            }
                        }

                        // Stamps the service's last execution using the code held in the
                        // parameters.
                        new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(Transacao.getContext()).Executar(ParametroSistema.CodigoServico);
                    }
                    catch (Exception error)
                    {
                        // A failure while loading parameters or stamping the run is only logged,
                        // and the pass continues with whatever ParametroSistema holds.
                        log.GravarLog(enuTipoLog.Error, ToString() + ".ExecutarProcedimento_ErroCarregarParametros", error, true, EventoWindowsLog, EventoWindowsFonte);
                    }

                    using (auditoriadetalhe_controleRepositorio repositorio = new auditoriadetalhe_controleRepositorio(Transacao.getContext()))
                    {
                        using (Repositorio.DAL.Repositorios.aboutjetclassRepositorio repositorioabout = new Repositorio.DAL.Repositorios.aboutjetclassRepositorio(Transacao.getContext()))
                        {
                            // Only the first row of the version table is read.
                            var versoes = repositorioabout.GetAll().FirstOrDefault();
                            // All three version parts must be non-empty; otherwise the version
                            // comparison and structure update are skipped for this pass.
                            if (versoes != null && !string.IsNullOrEmpty(versoes.versaosistema) && !string.IsNullOrEmpty(versoes.releasesistema) && !string.IsNullOrEmpty(versoes.subreleasesistema))
                            {
                                // For example, parts "5", "2" and "3" give "5.2.3", which is
                                // compared with the stored VersaoDratevio parameter.
                                string versaosistema = versoes.versaosistema + "." + versoes.releasesistema + "." + versoes.subreleasesistema;
                                //Sempre que pegar nova release ou assistência irá atualizar o parâmetro
                                if (versaosistema != ParametroSistema.VersaoDratevio)
                                {
                                    // The control table structure is updated before the new
                                    // version is saved.
                                    repositorio.AtualizarEstruturaTabela();
                                    using (gerenciamentoservico_parametroRepositorio rep = new gerenciamentoservico_parametroRepositorio(Transacao.getContext()))
                                    {
                                        // Writes the new version straight into the service's
                                        // parameter row; the in-memory ParametroSistema keeps the
                                        // old value until the next reload.
                                        var parametro = rep.Find((int)enuCodigoServico.AvaAuditoria, "VersaoDratevio");
                                        parametro.valorparametro = versaosistema;
                                        rep.Atualizar(parametro);
                                        rep.SaveAll();
                                    }
                                }
                            }
                        }

                        // Rows are materialized and sorted by table name before the loop.
                        // AtualizarAuditoriaTabela catches its own errors, so one failing table
                        // does not stop the rest.
                        foreach (Entidades.Repositorios.auditoriadetalhe_controle tabela in repositorio.Get(x => x.modificado == true).OrderBy(x => x.tabela).ToList())
                        {
                            AtualizarAuditoriaTabela(tabela, Transacao, log);
                        }

                        bool executar = true;

                        //Caso seja definido um horário específico às geração de auditoria, irá validar o horário com uma margem de 1h
                        //Definido para impedir problemas com serviço rodando muito tempo.
                        if (ParametroSistema.executarHorarioEspecifico)
                        {
                            System.Globalization.CultureInfo cultureinfo = new System.Globalization.CultureInfo("pt-BR");
                            try
                            {
                                // Builds today's date plus the configured time in pt-BR format and
                                // subtracts now. The pass runs only when that time is between 0
                                // and 1 hour ahead. For example, with "02:00" configured, 01:30
                                // gives 30 minutes and runs, 02:10 gives -10 minutes and is
                                // skipped, and 00:30 gives 1h30 and is skipped.
                                var tempo = Convert.ToDateTime(DateTime.Now.ToString("dd/MM/yyyy", cultureinfo) + " " + ParametroSistema.horarioEspecifico, cultureinfo) - DateTime.Now;
                                if (!(tempo >= new TimeSpan(0, 0, 0) && tempo <= new TimeSpan(1, 0, 0)))
                                {
                                    executar = false;
                                }
                            }
                            catch (Exception ex)
                            {
                                // If the configured time cannot be parsed, the error goes only to
                                // the Windows event log and executar stays true, so generation
                                // runs as if no window were set.
                                var error = ex.Message == null ? "" : ex.Message;
                                var innerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                                var stackTrace = ex.StackTrace == null ? "" : ex.StackTrace;

                                EventoWindows.GravarEvento("PelvivioAuditoria", "ServicoGerarAuditoriaDetalhada", string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", error, innerException, stackTrace), EventLogEntryType.Error);
                            }
                        }

                        if (executar)
                        {
                            //Realizando a carga de auditoria em Threads
                            ControleExecucaoThread.RemoveAll(x => !x.thrd.IsAlive);
                            // Finished threads were pruned just before, so an entry found in the
                            // list belongs to a thread that is still running.
                            foreach (Entidades.Repositorios.auditoriadetalhe_controle tabela in repositorio.Get(x => x.ativo == true).OrderBy(x => x.tabela).ToList())
                            {
                                if (ParametroSistema.ProcessoSimultaneoDeRegistro)
                                {
                                    // Threads are keyed by "schema.table". A table whose thread
                                    // from an earlier call is still alive gets no second thread.
                                    if (ControleExecucaoThread.Where(x => x.processo == "AUDITORIA" && x.controle == tabela.schematabela + "." + tabela.tabela).FirstOrDefault() == null)
                                    {
                                        var thr = new Auditoria_Detalhada.ControleEmissao();
                                        thr.processo = "AUDITORIA";
                                        thr.controle = tabela.schematabela + "." + tabela.tabela;
                                        thr.dtexecucao = DateTime.Now;
                                        // Each thread works on its own table row and opens its own
                                        // transaction in ThreadAuditoria.
                                        thr.thrd = new Thread(delegate ()
                                        {
                                            ThreadAuditoria(tabela);
                                        });
                                        thr.thrd.Start();
                                        // The entry is added after Start; the list itself is only
                                        // touched by the calling thread.
                                        ControleExecucaoThread.Add(thr);

                                        log.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", thr.processo, thr.controle, null, null, null, null, null, null, null, null,
                                            "ADICIONADO", null);
                                    }
                                }
                                else
                                {
                                    // Without simultaneous processing, tables are handled one
                                    // after another in the shared transaction and log.
                                    GerarAuditoriaDetalhe(tabela, Transacao, log);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception error)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, error);
            }
        }

        /// <summary>
        /// Thread body with its own transaction and log, so concurrent tables never share the
        /// caller's context. Any error that escapes, including one opening the transaction, goes to
        /// the Windows event log, because the thread has no caller to report to.
        /// </summary>
        private void ThreadAuditoria(Entidades.Repositorios.auditoriadetalhe_controle tabela)
        {
            try
            {
                using (Transacao Transacao = new Transacao())
                {
                    LogIncluir log = new LogIncluir(enuCodigoServico.AvaAuditoria, EventoWindowsLog, EventoWindowsFonte, Transacao.getContext());
                    Transacao.SetProcedureLog(new Action<string>(log.GravaLog));
                    GerarAuditoriaDetalhe(tabela, Transacao, log);
                }
            }
            catch (Exception error)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, error);
            }
        }

        /// <summary>
        /// Asks the database function to update the audit schema for one table. A reported error is
        /// logged as a warning and success as debug. Exceptions are logged and swallowed, so
        /// callers can loop over tables safely.
        /// </summary>
        public void AtualizarAuditoriaTabela(Entidades.Repositorios.auditoriadetalhe_controle tabela, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                var res = new fnc_atualizar_esquema_auditoriaFuncao(pTransacao.getContext()).Executar(tabela.tabela, tabela.schematabela);

                if (res.erro)
                {
                    string message = res.mensagem;
                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".AtualizarAuditoriaTabela", message);
                }
                else
                {
                    string message = res.mensagem;
                    plog.GravarLog(enuTipoLog.Debug, ToString() + ".AtualizarAuditoriaTabela", message);
                }
            }
            catch (Exception error)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".AtualizarAuditoriaTabela", null, null, null, null, null, null, null, null, null, null, null, null, null, null, error, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Generates audit detail in batches, resuming from the table's last stored sequence.
        /// Errors are logged and swallowed, which stops only this table.
        /// </summary>
        public void GerarAuditoriaDetalhe(Entidades.Repositorios.auditoriadetalhe_controle tabela, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                fnc_autoria_detalheFuncao metodo = new fnc_autoria_detalheFuncao(pTransacao.getContext());
                // A stored sequence of 0 means no progress yet, so generation starts at 1.
                long sequencia = 1;
                if (tabela.ultimasequencia != 0)
                    sequencia = tabela.ultimasequencia;

                //Caso exista mais sequência restante, continua a execução do procedimento para nova interação
                while (sequencia > 0)
                {
                    // Each call returns the next sequence to process, and the loop ends once it is
                    // 0 or below. For example, from 1 a first call returning 501 and a second
                    // returning 0 makes two calls. The last flags pass the parameters that control
                    // deleting copied audit rows and storing the source SQL command.
                    sequencia = metodo.Executar(sequencia, tabela.tabela, true, ParametroSistema.excluirRegistroAuditoriaCopia, ParametroSistema.GravarComandoSQLOrigem, tabela.schematabela).FirstOrDefault().proximasequencia;
                }
            }
            catch (Exception error)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".GerarAuditoriaDetalhe", null, null, null, null, null, null, null, null, null, null, null, null, null, null, error, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Tracks background audit threads across calls to this instance and is used to avoid
        /// starting two at once for the same table.
        /// </summary>
        private List<ControleEmissao> ControleExecucaoThread = new List<ControleEmissao>();

        /// <summary>
        /// One started thread with its process label, table key, start time and the Thread itself.
        /// </summary>
        private class ControleEmissao
        {
            public string processo { get; set; }
            public string controle { get; set; }
            public DateTime dtexecucao { get; set; }
            public Thread thrd { get; set; }
        }
    }
}
