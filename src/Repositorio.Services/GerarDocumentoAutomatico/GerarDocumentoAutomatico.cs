/*
 * Part of the partial class GerarDocumentoAutomatico: it writes error entries to the
 * filaexecucaoscript_log table, prunes finished threads from ControleExecucaoThreadFilaScripts,
 * and runs the Afretamento and Carregamento routines over lists of gerardocumentoautomatico
 * records. Each routine has three levels. A Thread* entry point opens a Transacao and a LogIncluir
 * bound to its context. A Processar* method loops over the records, and per-record work either
 * calls a database function or checks for existing documents before GerarManifestoApartirColeta.
 * Failures are logged through plog; a failure that reaches a Thread* entry point goes to the
 * Windows event log instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.GerarDocumentoAutomatico
{
    public partial class GerarDocumentoAutomatico
    {
        /// <summary>
        /// Any exception inside this method, including a failure to write the log row itself, is
        /// swallowed by the empty catch, so callers never see a logging error.
        /// </summary>
        private void GravaLogFilaScripts(Int64 pIdFilaExecucaoScript, string pMensagem, LogIncluir plog, Exception ex = null)
        {
            // inscreve a mensagem na tabela fila script log que posteriormente será replicada no log
            // de execução e para os respectivos responsáveis.
            try
            {
                // Exception details are appended only when ex is given; otherwise pMensagem is
                // stored as passed.
                if (ex != null)
                {
                    // Each exception part becomes an empty string when null, so string.Format
                    // never prints a missing value and the three labels always appear.
                    string Message = ex.Message == null ? "" : ex.Message;
                    string InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                    string StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                    string conexao = System.Configuration.ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString;

                    // A null or empty pMensagem becomes "" with no leading newline; a non-empty
                    // one gets a newline before the details. For example, "Falha" with ex.Message
                    // "x" and no inner exception gives "Falha", then "Message: x,", then "
                    // InnerException: ,", then the stack trace line.
                    if (string.IsNullOrEmpty(pMensagem))
                        pMensagem = "";
                    else
                        pMensagem += Environment.NewLine;

                    pMensagem += string.Format("Message: {0},"
                        + Environment.NewLine + " InnerException: {1},"
                        + Environment.NewLine + " StackTrace: {2}", Message, InnerException, StackTrace);
                }

                // The repository and the sequence function are built from plog.GravaLog, not from
                // a transaction context.
                using (var processa_filalog = new filaexecucaoscript_logRepositorio(plog.GravaLog))
                {
                    var fnc_sequence = new fnc_sequenceFuncao(plog.GravaLog);

                    var _servicologexecucao = new filaexecucaoscript_log();
                    // The id is taken from the named sequence before insertion rather than
                    // generated on save.
                    _servicologexecucao.id = fnc_sequence.Executar("manutencao.filaexecucaoscript_log");
                    _servicologexecucao.idfilaexecucaoscript = pIdFilaExecucaoScript;
                    _servicologexecucao.mensagem = pMensagem;
                    _servicologexecucao.tipolog = 2; // 2 erro sempre
                    _servicologexecucao.dtinc = DateTime.Now;
                    processa_filalog.Adicionar(_servicologexecucao);
                    // SaveAll runs inside the using block so the row is written before the
                    // repository is disposed.
                    processa_filalog.SaveAll();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Scans ControleExecucaoThreadFilaScripts, dropping threads that have finished. When
        /// bNonStop is false it also waits for each live thread to end and then removes it.
        /// </summary>
        void RemoveThreadListaFilaScripts(LogIncluir plog)
        {
            try
            {
                // Iterating over a ToList() copy lets entries be removed from the original
                // collection inside the loop without breaking the enumeration.
                foreach (var item in ControleExecucaoThreadFilaScripts.ToList())
                {
                    if (!item.thrd.IsAlive)
                    {
                        // The removal of a finished thread is logged at Debug level only when a
                        // logger is supplied; plog may be null here.
                        if (plog != null)
                            plog.GravarLog(enuTipoLog.Debug, "RemoveThreadListaFilaScripts", item.processo, item.controle, null, null, null, null, null, null, null, null, "REMOVIDO");
                        ControleExecucaoThreadFilaScripts.Remove(item);
                    }
                    else if (!bNonStop)
                    {
                        // Join blocks the calling thread until this worker ends, so with bNonStop
                        // false the method can wait on every live thread in turn.
                        item.thrd.Join();
                        ControleExecucaoThreadFilaScripts.Remove(item);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors during the scan are logged only when plog is present; otherwise they are
                // dropped and the remaining entries are left for a later call.
                if (plog != null)
                    plog.GravarLog(enuTipoLog.Error, "RemoveThreadListaFilaScripts", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        #region Afretamento

        /// <summary>
        /// Thread entry point for the Afretamento routine. It owns the Transacao, which is disposed
        /// when processing returns or throws.
        /// </summary>
        private void ThreadAfretamento(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico)
        {
            try
            {
                using (var pTransacao = new Transacao())
                {
                    // The logger is bound to the same context as the transaction, and
                    // SetProcedureLog hands its GravaLog back to the transaction, so both log
                    // through the same path.
                    LogIncluir plog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                    pTransacao.SetProcedureLog(plog.GravaLog);
                    ProcessarAfretamento(pGrupo, pEmpresa, pFilial, pUnidade, pGerarDocumentoAutomatico, pTransacao, plog);
                }
            }
            catch (Exception ex)
            {
                // Failures here, such as building the transaction or logger, are written to the
                // Windows event log because no plog may exist yet.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Runs GerarAfretamento for each record in list order. Because GerarAfretamento catches
        /// its own exceptions, one failing record does not stop the rest; this catch only sees
        /// errors outside the per-record calls.
        /// </summary>
        public void ProcessarAfretamento(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (var s = new gerardocumentoautomaticoRepositorio(pTransacao.getContext()))
                {
                    foreach (var gerardocaut in pGerarDocumentoAutomatico)
                    {
                        GerarAfretamento(gerardocaut, pTransacao, plog);
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarAfretamento", null, null, null, pGrupo, pEmpresa, pFilial, pUnidade, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Calls the database function with usuariocodigoemissor and sequencia. An error flag in
        /// its result is logged, but a successful result leads to no further action here.
        /// </summary>
        private void GerarAfretamento(Repositorio.Entidades.Repositorios.gerardocumentoautomatico gerardocaut, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                var servico = new fnc_gerardocumentoautomatico_processar_afretamentoFuncao(pTransacao.getContext());
                var retorno = servico.Executar(gerardocaut.usuariocodigoemissor, gerardocaut.sequencia);

                // When the function reports an error, the message is logged twice: a Debug entry
                // in the general log and an Error entry in the automatic-document log under the
                // Afretamento routine.
                if (retorno.erro)
                {
                    // The description names the function and its two arguments, followed on a new
                    // line by the returned message.
                    var descricao = string.Format("Retorno método \"fnc_gerardocumentoautomatico_processar_afretamento\" paramêtros({0},{1}): ", gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) +
                    Environment.NewLine + retorno.mensagem;

                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".GerarAfretamento", descricao,
                        null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);

                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.Afretamento, this.ToString() + ".GerarAfretamento", descricao, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                }
            }
            catch (Exception ex)
            {
                // An exception is logged as Error in both the general and the automatic-document
                // logs, carrying the record's document identifiers and sequencia.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".GerarAfretamento", null, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade,
                    gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, ex, EventoWindowsLog, EventoWindowsFonte);
                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.Afretamento, this.ToString() + ".GerarAfretamento", ex, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
            }
        }

        #endregion Afretamento

        #region Carregamento

        /// <summary>
        /// Thread entry point for Carregamento, built like ThreadAfretamento: one Transacao and one
        /// logger per run, with failures that escape going to the Windows event log.
        /// </summary>
        private void ThreadCarregamento(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico)
        {
            try
            {
                using (var pTransacao = new Transacao())
                {
                    LogIncluir plog = null;
                    plog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                    pTransacao.SetProcedureLog(plog.GravaLog);
                    ProcessarCarregamento(pGrupo, pEmpresa, pFilial, pUnidade, pGerarDocumentoAutomatico, pTransacao, plog);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// For each record, a manifest is generated from the collection only when no conhecimento
        /// or NFS-e numbered above 1000000 exists for its sequencia and no unauthorized one exists
        /// either. Otherwise a warning is logged. An exception on any record jumps to the outer
        /// catch and skips all records after it.
        /// </summary>
        public void ProcessarCarregamento(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (var s = new gerardocumentoautomaticoRepositorio(pTransacao.getContext()))
                {
                    foreach (var gerardocaut in pGerarDocumentoAutomatico)
                    {
                        using (var sf = new gerardocumentoautomatico_conhecimentoRepositorio(pTransacao.getContext()))
                        {
                            var notafiscalservico = new gerardocumentoautomatico_notafiscalservicoRepositorio(pTransacao.getContext());
                            // Both lookups match on sequencia and require numero greater than
                            // 1000000; FirstOrDefault yields null when nothing matches.
                            var ConhecimentoGerado = sf.Get(x => x.sequencia == gerardocaut.sequencia && x.numero > 1000000).FirstOrDefault();
                            var NfseGerada = notafiscalservico.Get(x => x.sequencia == gerardocaut.sequencia && x.numero > 1000000).FirstOrDefault();

                            if (ConhecimentoGerado == null && NfseGerada == null)
                            {
                                // Reached only when neither document numbered above 1000000
                                // exists. It then checks for documents from this sequencia that
                                // are not authorized.
                                var CteNaoAutorizado = sf.ConhecimentoNaoAutorizado(gerardocaut.sequencia).FirstOrDefault();
                                var NfseNaoAutorizada = notafiscalservico.NotaFiscalServicoNaoAutorizado(gerardocaut.sequencia).FirstOrDefault();

                                if (CteNaoAutorizado == null && NfseNaoAutorizada == null)
                                {
                                    // The manifest is generated only when both the conhecimento
                                    // and the NFS-e checks come back empty.
                                    GerarManifestoApartirColeta(gerardocaut, pTransacao, plog);
                                }
                                else
                                {
                                    // When an unauthorized document exists, the message is logged
                                    // at Debug level and in the automatic-document log as Atencao
                                    // under the Coleta routine, and no manifest is generated.
                                    var mensagem = string.Format("Coleta número: {0}, Mensagem: Não é possível gerar o manifesto automaticamente pois existem documentos eletrônicos gerados a partir desta coleta que não estão autorizados.", gerardocaut.numero);
                                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarCarregamento", mensagem, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);

                                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Atencao, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.Coleta, this.ToString() + ".ProcessarCarregamento", mensagem, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                                }
                            }
                            else
                            {
                                // Reached when a conhecimento or NFS-e numbered above 1000000
                                // already exists for the sequencia. The same two log entries are
                                // written and no manifest is generated.
                                var mensagem = string.Format("Coleta número: {0}, Mensagem: Não é possível gerar o manifesto automaticamente pois existem documentos gerados a partir desta coleta que não estão impressos.", gerardocaut.numero);
                                plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ProcessarCarregamento", mensagem, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);

                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Atencao, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.Coleta, this.ToString() + ".ProcessarCarregamento", mensagem, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);

                            }
                            // The NFS-e repository is created outside a using block, so it is
                            // disposed here explicitly on each pass, while sf is disposed by its
                            // using.
                            notafiscalservico.Dispose();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error entry carries only the group, company, branch and unit arguments, not
                // the identifiers of the record that failed.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarCarregamento", null, null, null, pGrupo, pEmpresa, pFilial, pUnidade, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }



        #endregion Carregamento
    }
}
