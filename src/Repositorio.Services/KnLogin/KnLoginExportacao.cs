/*
 * Exports audit records for each active shipment table by visiting table groups in ascending
 * execution order and running a database function once for each audit sequence the table has not
 * yet processed, with each sequence committed in its own transaction. ExecutarProcedimento drives
 * a run, either inline or with one thread per table, depending on
 * ParametroSistema.ProcessoSimultaneoDeRegistro. In threaded mode, Thread_KnLogin and
 * ordemexecucao_KnLogin, guarded by bloqueio_KnLogin, keep tables of different orders from running
 * at the same time. GeraDocumento separately runs the XML generation function for shipments in
 * situations 2 and 6. Every catch path writes to the Windows event log, with the connection
 * password masked, and to the service log.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Repositorio.Services.KnLogin
{
    public class KnLoginExportacao
    {

        /// <summary>
        /// Event log name and source, used both for the direct Windows event writes in the catch
        /// blocks and when building ParametroSistema and log.
        /// </summary>
        private static String EventoWindowsLog = "KnLogin";
        private static String EventoWindowsFonte = "ServicoExportacaoKnLogin";

        /// <summary>
        /// Names of tables whose export thread is still running. A name is added before its thread
        /// starts and removed in that thread's finally, both under bloqueio_KnLogin, so a table
        /// already listed is not started a second time.
        /// </summary>
        public List<String> Thread_KnLogin = new List<String>();
        /// <summary>
        /// Its ProcessoSimultaneoDeRegistro value decides whether ExecutarProcedimento exports
        /// tables on separate threads or one after another on the calling thread.
        /// </summary>
        public Repositorio.Services.Maintenance.KnLogin ParametroSistema = new Repositorio.Services.Maintenance.KnLogin(EventoWindowsLog, EventoWindowsFonte);

        Maintenance.LogIncluir log = new Maintenance.LogIncluir(Maintenance.Enums.enuCodigoServico.KnLogin, EventoWindowsLog, EventoWindowsFonte);
        /// <summary>
        /// Execution order owned by the threads now running. Null means no thread is active, so any
        /// order may start.
        /// </summary>
        int? ordemexecucao_KnLogin = null;
        /// <summary>
        /// Lock that guards Thread_KnLogin and ordemexecucao_KnLogin, and the monitor on which a
        /// waiting order sleeps.
        /// </summary>
        private readonly object bloqueio_KnLogin = new object();

        public void ExecutarProcedimento()
        {
            try
            {
                embarque_tabelaRepositorio embarque_tabelaRepositorio = new embarque_tabelaRepositorio(log.GravaLog);
                List<embarque_tabela> embarque_tabelaLista = embarque_tabelaRepositorio.Get(x => x.ativo == true).ToList();
                // Max throws on an empty list when no table is active, which lands in the catch
                // below and is logged as an error.
                int ordemMaxima = embarque_tabelaLista.Max(x => x.ordemexecucao);

                ordemexecucao_KnLogin = null;
                // Orders are visited from 0 up to the highest, so with orders 0 and 2 the pass for
                // 1 is empty, and negative orders are never visited.
                for (int ordem = 0; ordem <= ordemMaxima; ordem++)
                {
                    // Within one order, tables run alphabetically by name.
                    foreach (embarque_tabela embTab in embarque_tabelaLista.Where(x => x.ordemexecucao == ordem).OrderBy(x => x.tabela))
                    {
                        if (ParametroSistema.ProcessoSimultaneoDeRegistro)
                        {
                            lock (bloqueio_KnLogin)
                            {
                                // Tables of the same order pass straight through, while a later
                                // order blocks until the last thread of the earlier order clears
                                // ordemexecucao_KnLogin to null. Monitor.Wait releases the lock
                                // while sleeping, so finishing threads can enter it, and the
                                // condition is rechecked after each wait of at most 100000 ms.
                                while (ordem != ordemexecucao_KnLogin && ordemexecucao_KnLogin != null)
                                    Monitor.Wait(bloqueio_KnLogin, 100000);
                                ordemexecucao_KnLogin = ordem;

                                if (!Thread_KnLogin.Contains(embTab.tabela))
                                {
                                    Thread_KnLogin.Add(embTab.tabela);
                                    // Since C# 5 the foreach variable embTab is a fresh variable
                                    // per iteration, so each thread captures its own table.
                                    Thread t = new Thread(delegate () { ThreadAuditoria(embTab); });
                                    t.Start();
                                }
                            }
                        }
                        else
                        {
                            // Sequential mode: this table is fully exported on the calling thread
                            // before the next one is considered.
                            ExportarDocumento(embTab);
                        }
                    }
                }
                embarque_tabelaRepositorio.Dispose();
            }
            catch (Exception ex)
            {
                String Message = ex.Message == null ? "" : ex.Message;
                String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                String StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                // The connection string goes only into the event log entry, with its password
                // masked; the service log below gets the same details without it.
                String Conexao = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, $@"Message: {Message};
 InnerException: {InnerException};
 StackTrace: {StackTrace};
 Conexao: {Conexao}", EventLogEntryType.Error);

                log.GravarLog(Maintenance.Enums.enuTipoLog.Error, $@"{this.ToString()}.ExecutarProcedimento", $@"Message: {Message}," + Environment.NewLine +
                                                                                            $" InnerException: {InnerException}," + Environment.NewLine +
                                                                                            $" StackTrace: {StackTrace}");
            }
        }

        /// <summary>
        /// Thread body for one table: it exports the table and then frees the table's slot whether
        /// or not the export throws.
        /// </summary>
        private void ThreadAuditoria(embarque_tabela embTab)
        {
            try
            {
                try
                {
                    log.GravarLog(Maintenance.Enums.enuTipoLog.Debug, $"{this.ToString()}.Add", $"{embTab.tabela}");
                    ExportarDocumento(embTab);
                }
                finally
                {
                    lock (bloqueio_KnLogin)
                    {
                        Thread_KnLogin.RemoveAll(x => x == embTab.tabela);

                        // When the last running table leaves, the order is released so a waiting
                        // ExecutarProcedimento can move on to the next order.
                        if (Thread_KnLogin.Count == 0)
                            ordemexecucao_KnLogin = null;

                        log.GravarLog(Maintenance.Enums.enuTipoLog.Debug, $"{this.ToString()}.Remove", $"{embTab.tabela}" + $"Contador {Thread_KnLogin.Count}" + $"Ordem {ordemexecucao_KnLogin ?? 0}");
                    }
                }
            }
            catch (Exception ex)
            {
                String Message = ex.Message == null ? "" : ex.Message;
                String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                String StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                String Conexao = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, $@"Message: {Message};
 InnerException: {InnerException};
 StackTrace: {StackTrace};
 Conexao: {Conexao}", EventLogEntryType.Error);

                log.GravarLog(Maintenance.Enums.enuTipoLog.Error, $@"{this.ToString()}.ThreadAuditoria", $@"Message: {Message}," + Environment.NewLine +
                                                            $" InnerException: {InnerException}," + Environment.NewLine +
                                                            $" StackTrace: {StackTrace}");
            }
        }
        /// <summary>
        /// Brings one table up to date with its audit control. If the control's last sequence is 13
        /// and the table last processed 10, sequences 11, 12 and 13 are each run and recorded in
        /// their own transaction. A missing control row, or no new sequence, only logs a warning.
        /// </summary>
        private void ExportarDocumento(embarque_tabela embTab)
        {
            try
            {
                String Mensagem = "";

                auditoriadetalhe_controleRepositorio auditoriadetalhe_controle = new auditoriadetalhe_controleRepositorio(log.GravaLog);
                var auditoria = auditoriadetalhe_controle.Find(embTab.tabela);

                if (auditoria == null)
                {
                    Mensagem = $"Auditoria não está ativa para tabela: {embTab.tabela}.";
                    log.GravarLog(Maintenance.Enums.enuTipoLog.Warning, $@"{this.ToString()}.ExportarDocumento", Mensagem);
                    return;
                }

                if (auditoria.ultimasequencia <= embTab.ultimasequenciaauditoria)
                {
                    Mensagem = $"Não existem registros para exportar para tabela: {embTab.tabela}.";
                    log.GravarLog(Maintenance.Enums.enuTipoLog.Warning, $@"{this.ToString()}.ExportarDocumento", Mensagem);
                    return;
                }

                // Because sequences advance one at a time, a failure leaves every earlier sequence
                // committed and recorded, and the next run starts again at the failed one.
                for (long sequencia = embTab.ultimasequenciaauditoria + 1; sequencia <= auditoria.ultimasequencia; sequencia++)
                {
                    Transacao transacao = new Transacao(log.GravaLog);
                    transacao.Begin();
                    try
                    {
                        new fnc_shipment_verifica_condicaoFuncao(transacao.getContext()).Executar(sequencia, embTab.tabela);

                        //Atualiza a ultimasequencia_processada da tabela que foi exportado
                        new embarque_tabelaRepositorio(log.GravaLog).AtualizarSequenciaTabela(sequencia, embTab.tabela);

                        transacao.Commit();
                    }
                    catch (Exception ex)
                    {
                        transacao.Rollback();

                        String Message = ex.Message == null ? "" : ex.Message;
                        String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                        String StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                        String Conexao = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                        EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, $@"Message: {Message};
 InnerException: {InnerException};
 StackTrace: {StackTrace};
 Conexao: {Conexao}", EventLogEntryType.Error);

                        Mensagem = $@"Message: {Message}," + Environment.NewLine +
                                    $" InnerException: {InnerException}," + Environment.NewLine +
                                    $" StackTrace: {StackTrace}";
                        log.GravarLog(Maintenance.Enums.enuTipoLog.Error, $@"{this.ToString()}.ExportarDocumento", Mensagem);
                        // Stops at the first failing sequence rather than skipping it, so the
                        // recorded last sequence never jumps past an unprocessed one.
                        return;
                    }
                    finally { transacao.Dispose(); }
                }
                auditoriadetalhe_controle.Dispose();
            }

            catch (Exception ex)
            {
                String Message = ex.Message == null ? "" : ex.Message;
                String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                String StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                String Conexao = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, $@"Message: {Message};
 InnerException: {InnerException};
 StackTrace: {StackTrace};
 Conexao: {Conexao}", EventLogEntryType.Error);

                String Mensagem = $@"Message: {Message}," + Environment.NewLine +
                            $" InnerException: {InnerException}," + Environment.NewLine +
                            $" StackTrace: {StackTrace}";
                log.GravarLog(Maintenance.Enums.enuTipoLog.Error, $@"{this.ToString()}.ExportarDocumento", Mensagem);
            }
        }

        /// <summary>
        /// Runs the XML generation function for each shipment whose situacaoxml is 2 or 6, each in
        /// its own transaction. The second OrderBy becomes the primary key, and LINQ's stable sort
        /// keeps the sequencia order inside it, so all situation 2 shipments go first in ascending
        /// sequencia, then those in situation 6. The first failure is rolled back and logged, and
        /// it ends the loop. Errors outside the per-item try, such as in the query, propagate to
        /// the caller.
        /// </summary>
        public void GeraDocumento()
        {
            embarque_shipmentRepositorio embarque_shipment = new embarque_shipmentRepositorio(log.GravaLog);

            foreach (var item in embarque_shipment.Get(x => x.situacaoxml == 2 || x.situacaoxml == 6).ToList().OrderBy(x => x.sequencia).OrderBy(x => x.situacaoxml))
            {
                String Mensagem = "";
                Transacao transacao = new Transacao(log.GravaLog);
                try
                {
                    transacao.Begin();
                    new fnc_shipment_geraxmlFuncao(transacao.getContext()).Executar(item.sequencia);
                    transacao.Commit();
                }
                catch (Exception ex)
                {
                    transacao.Rollback();

                    String Message = ex.Message == null ? "" : ex.Message;
                    String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                    String StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                    String Conexao = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                    EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, $@"Message: {Message};
 InnerException: {InnerException};
 StackTrace: {StackTrace};
 Conexao: {Conexao}", EventLogEntryType.Error);

                    Mensagem = $@"Message: {Message}," + Environment.NewLine +
                                $" InnerException: {InnerException}," + Environment.NewLine +
                                $" StackTrace: {StackTrace}";
                    log.GravarLog(Maintenance.Enums.enuTipoLog.Error, $@"{this.ToString()}.ExportarDocumento", Mensagem);
                    return;
                }
                finally { transacao.Dispose(); }
            }
        }

        /// <summary>
        /// Replaces any Password or Pwd value in a connection string with **** before the string is
        /// written to the event log. A string the builder cannot parse yields an empty string
        /// rather than the raw text.
        /// </summary>
        private static string OcultarSenha(string conexao)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = conexao };
                foreach (string chave in new[] { "Password", "Pwd" })
                    if (builder.ContainsKey(chave))
                        builder[chave] = "****";
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return "";
            }
        }
    }
}
