/*
 * Generates transport documents automatically for rows queued as gerardocumentoautomatico requests
 * and records every failure in two logs. ThreadTransporte opens its own Transacao, builds a
 * LogIncluir on that transaction's context, and hands both to ProcessarTransporte, which calls
 * GerarTransporte once per request row. GerarTransporte and GerarRedespachoApartirColeta each call
 * a database function wrapper on the shared context. When the result flags erro, they write a
 * warning to the general log and an error entry to the automatic-document log, tied to the
 * produced document when the result carries its number and to the request row otherwise. Each
 * level catches its own exceptions, so a failing row is logged and processing continues.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
namespace Repositorio.Services.GerarDocumentoAutomatico
{
    public partial class GerarDocumentoAutomatico
    {
        /// <summary>
        /// Event log name used with EventoWindowsFonte when building LogIncluir, in every
        /// catch-block GravarLog call, and for direct writes to the Windows event log when no
        /// LogIncluir exists yet.
        /// </summary>
        private static string EventoWindowsLog = "FensaBex";
        private static string EventoWindowsFonte = "ServicoGerarDocumentoAutomatico";

        /// <summary>
        /// Holds ControleEmissao entries. These are instance fields, so each
        /// GerarDocumentoAutomatico instance keeps its own lists, separate from the two lists
        /// below.
        /// </summary>
        private List<ControleEmissao> ControleExecucaoThread = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadDespesaOperacional = new List<ControleEmissao>();
        private List<ControleEmissao> ControleExecucaoThreadFilaScripts = new List<ControleEmissao>();

        /// <summary>
        /// Variável usada para manter o serviço vivo. Evitando que o mesmo pare de funcionar.
        /// </summary>        
        public bool bNonStop = true;

        /// <summary>
        /// Value type grouping a flag and two integers, so assigning it copies all three fields
        /// rather than sharing a reference.
        /// </summary>
        private struct CamposAdicionais
        {
            public Boolean rodandoservico;
            public int despesaoperacional;
            public int ordemvinculada;

            /// <summary>
            /// Sets every field from its parameter; before C# 11 a struct constructor had to assign
            /// all fields before returning.
            /// </summary>
            public CamposAdicionais(Boolean pRodandoServico,
                                    int pDespesaOperacional,
                                    int pOrdemVinculada)
            {
                rodandoservico = pRodandoServico;
                despesaoperacional = pDespesaOperacional;
                ordemvinculada = pOrdemVinculada;
            }
        }


        /// <summary>
        /// usado para gerar o documento transporte futuro automatico a partir coleta
        /// </summary>
        private void GerarRedespachoApartirColeta(gerardocumentoautomatico gerardocaut,
                                                 Transacao pTransacao,
                                                 LogIncluir plog)
        {
            // Any exception from the function call or from the result logging lands in the catch
            // below, so nothing propagates to the caller.
            try
            {
                // The function wrapper runs on the transaction's context, so its work shares the
                // caller's transaction, and the using block disposes the wrapper when the loop
                // ends.
                using (fnc_gerar_redespacho_apartir_coletaFuncao rAutomatico = new fnc_gerar_redespacho_apartir_coletaFuncao(pTransacao.getContext()))
                {
                    // Eleven arguments are built from the request row; its filial and unidade fill
                    // both the third and fourth and the eighth and ninth positions.
                    // Convert.ToInt32 turns a null field into 0. ToList reads every result row
                    // before the loop body starts writing logs through the same context.
                    foreach (fnc_gerar_redespacho_apartir_coleta item in rAutomatico.Executar(
                                                                             Convert.ToInt32(gerardocaut.grupo),
                                                                             Convert.ToInt32(gerardocaut.empresa),
                                                                             Convert.ToInt32(gerardocaut.filial),
                                                                             Convert.ToInt32(gerardocaut.unidade),
                                                                             Convert.ToInt32(gerardocaut.diferenciadornumero),
                                                                             Convert.ToInt32(gerardocaut.serie),
                                                                             Convert.ToInt32(gerardocaut.numero),
                                                                             Convert.ToInt32(gerardocaut.filial),
                                                                             Convert.ToInt32(gerardocaut.unidade),
                                                                             gerardocaut.usuariocodigoemissor,
                                                                             gerardocaut.sequencia).ToList())
                    {
                        // Rows without erro produce no output, so a successful generation leaves
                        // no log entry.
                        if (item.erro)
                        {
                            // A result carrying a real document number is logged against that
                            // document: the item's own group, company, branch, unit and
                            // differentiator, document type 46 and series 0. A null or 0 numero
                            // falls to the else branch and is logged against the request row
                            // instead; for example, item.numero = 0 uses gerardocaut.numero.
                            if (item.numero != null && item.numero != 0)
                            {
                                // The message names the database function, lists the eleven
                                // arguments as they appear on the request (a null prints as
                                // empty), then adds the function's own message on a new line.
                                string xmensagem = string.Format("Retorno método \"fnc_gerar_redespacho_apartir_coleta\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}): ",
                                                                                                                                             gerardocaut.grupo,
                                                                                                                                             gerardocaut.empresa,
                                                                                                                                             gerardocaut.filial,
                                                                                                                                             gerardocaut.unidade,
                                                                                                                                             gerardocaut.diferenciadornumero,
                                                                                                                                             gerardocaut.serie,
                                                                                                                                             gerardocaut.numero,
                                                                                                                                             gerardocaut.filial,
                                                                                                                                             gerardocaut.unidade,
                                                                                                                                             gerardocaut.usuariocodigoemissor,
                                                                                                                                             gerardocaut.sequencia) + Environment.NewLine +
                                                                                                                item.mensagem;

                                // Warning in the general log, carrying the function's
                                // exceptioncontext and the request sequence so the entry can be
                                // matched to its queue row.
                                plog.GravarLog(enuTipoLog.Warning, Convert.ToString(this) + ".GerarRedespachoApartirColeta", xmensagem, item.exceptioncontext, 46, item.grupo, item.empresa,
                                               item.filial, item.unidade, item.diferenciadornumero, 0, item.numero, null, null, null, gerardocaut.sequencia);

                                // The same message goes to the automatic-document log as an Error
                                // under the GeracaoTransporte routine, attributed to the emitting
                                // user of the request.
                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GeracaoTransporte, Convert.ToString(this) + ".GerarRedespachoApartirColeta", xmensagem, gerardocaut.usuariocodigoemissor, 46, item.grupo, item.empresa,
                                                                  item.filial, item.unidade, item.diferenciadornumero, 0, item.numero, null, null); //nao executou, mas tem numero
                            }
                            else
                            {
                                string xmensagem = string.Format("Retorno método \"fnc_gerar_redespacho_apartir_coleta\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}): ",
                                                                                                                            gerardocaut.grupo,
                                                                                                                            gerardocaut.empresa,
                                                                                                                            gerardocaut.filial,
                                                                                                                            gerardocaut.unidade,
                                                                                                                            gerardocaut.diferenciadornumero,
                                                                                                                            gerardocaut.serie,
                                                                                                                            gerardocaut.numero,
                                                                                                                            gerardocaut.filial,
                                                                                                                            gerardocaut.unidade,
                                                                                                                            gerardocaut.usuariocodigoemissor,
                                                                                                                            gerardocaut.sequencia) + Environment.NewLine +
                                                                               item.mensagem;

                                // Because no document number came back, the request row's own
                                // identifiers, type and series are recorded instead of the item's.
                                plog.GravarLog(enuTipoLog.Warning, Convert.ToString(this) + ".GerarRedespachoApartirColeta", xmensagem, item.exceptioncontext, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa,
                                               gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);

                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GeracaoTransporte, Convert.ToString(this) + ".GerarRedespachoApartirColeta", xmensagem, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa,
                                                                  gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the exception with the event log name and source, filling only group,
                // company, branch, unit and sequence.
                plog.GravarLog(enuTipoLog.Error, Convert.ToString(this) + ".GerarRedespachoApartirColeta", null,
                                                null 
                                              , null, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial,
                                                gerardocaut.unidade, null, null, null, null, null, null, gerardocaut.sequencia,
                                                ex, EventoWindowsLog, EventoWindowsFonte);

                // The exception is also written to the automatic-document log against the full
                // request identifiers. It goes no further, so callers never see it.
                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GeracaoTransporte, Convert.ToString(this) + ".GerarRedespachoApartirColeta",
                                                              ex, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa,
                                                              gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null);

            }
        }        

        /// <summary>
        /// Entry point for one batch. It creates the Transacao that ProcessarTransporte needs, and
        /// disposing it through using closes that context when the batch ends.
        /// </summary>
        private void ThreadTransporte(Int32 pGrupo,
                                      Int32 pEmpresa,
                                      Int32? pFilial,
                                      Int32? pUnidade,
                                      List<gerardocumentoautomatico> pGerarDocumentoAutomatico)
        {
            try
            {
                using (Transacao vTransacao = new Transacao())
                {

                    // The log is bound to the same context as the work, so log writes go through
                    // the batch's transaction.
                    LogIncluir plog = new LogIncluir(enuCodigoServico.FensaBex, Repositorio.Services.GerarDocumentoAutomatico.GerarDocumentoAutomatico.EventoWindowsLog,
                                                    Repositorio.Services.GerarDocumentoAutomatico.GerarDocumentoAutomatico.EventoWindowsFonte, vTransacao.getContext());

                    // Registers plog's GravaLog method with the transaction as its procedure log.
                    vTransacao.SetProcedureLog(plog.GravaLog);

                    // Group, company, branch and unit are passed through only so
                    // ProcessarTransporte can identify the batch if it fails.
                    ProcessarTransporte(pGrupo,
                                        pEmpresa,
                                        pFilial,
                                        pUnidade,
                                        pGerarDocumentoAutomatico,
                                        vTransacao,
                                        plog);
                
                }
            }
            catch (Exception ex)
            {
                // Reached when the Transacao or LogIncluir cannot be created, or an exception
                // escapes ProcessarTransporte. No usable LogIncluir is assumed here, so the error
                // is written straight to the Windows event log.
                EventoWindows.GravarEvento(Repositorio.Services.GerarDocumentoAutomatico.GerarDocumentoAutomatico.EventoWindowsLog,
                                           Repositorio.Services.GerarDocumentoAutomatico.GerarDocumentoAutomatico.EventoWindowsFonte,
                                           null,
                                           EventLogEntryType.Error,
                                           ex);
            }
        }

        /// <summary>
        /// Public, so a caller with its own transaction and log can process a list directly instead
        /// of going through ThreadTransporte.
        /// </summary>
        public void ProcessarTransporte(Int32 pGrupo,
                                       Int32 pEmpresa,
                                       Int32? pFilial,
                                       Int32? pUnidade,
                                       List<gerardocumentoautomatico> pGerarDocumentoAutomatico,
                                       Transacao pTransacao,
                                       LogIncluir plog)
        {
            try
            {
                using (gerardocumentoautomaticoRepositorio rgera = new gerardocumentoautomaticoRepositorio(pTransacao.getContext()))
                {
                    // Rows are handled in list order, one GerarTransporte call each. An empty list
                    // does nothing, and a null list throws at the foreach and is caught below.
                    foreach (var item in pGerarDocumentoAutomatico)
                    {
                        GerarTransporte(item,
                                        pTransacao,
                                        plog);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged with the batch's group, company, branch and unit only,
                // since it is not tied to a single row.
                plog.GravarLog(enuTipoLog.Error, Convert.ToString(this) + ".ProcessarTransporte", null,
                                                                                null
                                                 , null, pGrupo, pEmpresa, pFilial,
                                                                                  pUnidade, null, null, null, null, null, null, null,
                                                                                   ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Asks the database to process one request, identified only by its emitting user and
        /// sequence, and logs an error result. It returns nothing to the caller.
        /// </summary>
        private void GerarTransporte(gerardocumentoautomatico gerardocaut,
                                                 Transacao pTransacao,
                                                 LogIncluir plog)
        {
            try
            {
                // The function returns a single result object, not a list, so each request yields
                // at most one outcome.
                fnc_gerardocumentoautomatico_processar_transporte item = new fnc_gerardocumentoautomatico_processar_transporteFuncao(pTransacao.getContext()).Executar(gerardocaut.usuariocodigoemissor, gerardocaut.sequencia);

                // A result without erro is left unlogged.
                if (item.erro)
                {
                    // When a transport number came back, the entry is tied to that transport
                    // document: type 201, the item's group, company and transport differentiator,
                    // with branch, unit and series null. Only a null numerotransporte falls to the
                    // request-based branch.
                    if (item.numerotransporte != null)
                    {
                        // Format: the function name, emitting user and sequence, then the
                        // function's message on the next line.
                        string xmensagem = string.Format("Retorno método \"fnc_gerardocumentoautomatico_processar_transporte\" paramêtros({0},{1}): ",
                                                                                                                                    gerardocaut.usuariocodigoemissor,
                                                                                                                                    gerardocaut.sequencia) + Environment.NewLine +
                                                                                                        item.mensagem;

                        plog.GravarLog(enuTipoLog.Warning, Convert.ToString(this) + ".GerarTransporte", xmensagem, null, 201, item.grupo, item.empresa, null, null, item.diferenciadortransporte, null, item.numerotransporte,
                                       null, null, null, gerardocaut.sequencia);

                        // Logged as an Error under the ProcessarTransporterFuturo routine, in the
                        // same way GerarRedespachoApartirColeta logs under GeracaoTransporte.
                        plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.ProcessarTransporterFuturo, Convert.ToString(this) + ".GerarTransporte", xmensagem, gerardocaut.usuariocodigoemissor, 201, item.grupo, item.empresa, null, null, item.diferenciadortransporte, null, item.numerotransporte,
                                       null, null);
                    }
                    else
                    {
                        string xmensagem = string.Format("Retorno método \"fnc_gerardocumentoautomatico_processar_transporte\" paramêtros({0},{1}): ",
                                                                                                                                    gerardocaut.usuariocodigoemissor,
                                                                                                                                    gerardocaut.sequencia) + Environment.NewLine +
                                                                                                        item.mensagem;

                        // No transport number exists, so the warning carries the request row's
                        // document type and identifiers.
                        plog.GravarLog(enuTipoLog.Warning, Convert.ToString(this) + ".GerarTransporte", xmensagem, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa,
                                       gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);

                        plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.ProcessarTransporterFuturo, Convert.ToString(this) + ".GerarTransporte", xmensagem, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa,
                                                                  gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null);
                    }


                }
                
            }
            catch (Exception ex)
            {
                // The exception is logged against the request's full identifiers and sequence with
                // the event log name and source, and is not rethrown. A failing row therefore does
                // not end the loop in ProcessarTransporte.
                plog.GravarLog(enuTipoLog.Error, Convert.ToString(this) + ".GerarTransporte", null,
                                                null
                                              , gerardocaut.tipodocumento,
                                                gerardocaut.grupo, gerardocaut.empresa,
                                                gerardocaut.filial, gerardocaut.unidade,
                                                gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero,
                                                null, null, null, gerardocaut.sequencia,
                                                ex, EventoWindowsLog, EventoWindowsFonte);

                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.ProcessarTransporterFuturo, Convert.ToString(this) + ".GerarTransporte",
                                                              ex, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa,
                                                              gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null);

            }


        }
        /// <summary>
        /// Parameterless void wrapper that forwards to ThreadNotaFiscalEntradaFilaEmissao; its
        /// signature matches ThreadStart, so it can be handed to a Thread.
        /// </summary>
        private void ExecutarNotaFiscalEntradaFilaEmissao()
        {
            this.ThreadNotaFiscalEntradaFilaEmissao(); 
        }

        /// <summary>
        /// Forwards to ExecutarProcedimentoDespesaOperacional with no further work.
        /// </summary>
        private void ExecutarDespesaOperacional()
        {
            this.ExecutarProcedimentoDespesaOperacional();
        }
        /// <summary>
        /// Forwards to ExecutarProcedimentoFilaScripts with no further work.
        /// </summary>
        private void ExecutarFilaScripts()
        {
            this.ExecutarProcedimentoFilaScripts();
        }

        /// <summary>
        /// Forwards to ExecutarProcedimentoColetaXMLRecebido with no further work.
        /// </summary>
        private void ExecutarColetaXMLRecebido()
            { this.ExecutarProcedimentoColetaXMLRecebido(); }

        /// <summary>
        /// Record stored in the ControleExecucaoThread lists, pairing a process name and a control
        /// string with an execution time and a Thread.
        /// </summary>
        private class ControleEmissao
        {
            public String processo { get; set; }
            public string controle { get; set; }
            public DateTime dtexecucao { get; set; }
            /// <summary>
            /// Reference to the System.Threading.Thread object associated with this entry.
            /// </summary>
            public System.Threading.Thread thrd { get; set; }
        }
    }
}
