/*
 * Runs the automatic settlement of invoice batch rows and tidies a shared list of worker threads.
 * ThreadFaturaBaixa loops while bNonStop is set. On each pass it opens a fresh Transacao and
 * LogIncluir, hands them to ProcessarFaturaBaixa, then sleeps for the configured interval.
 * ProcessarFaturaBaixa loads the pending rows for one group and company and passes each to
 * EfetuarBaixaFatura, which calls the database settlement function and logs its message.
 * RemoveThreadListaDespesaOperacional drops finished threads from
 * ControleExecucaoThreadDespesaOperacional and, once stopping, waits for running ones before
 * removing them.
 */
namespace Repositorio.Services.GerarDocumentoAutomatico
{
    using Repositorio.DAL.Contexto;
    using Repositorio.DAL.Repositorios;
    using Repositorio.Entidades.Repositorios;
    using Repositorio.Entidades.Funcoes;
    using Repositorio.DAL.Funcoes;
    using Repositorio.Services.Maintenance;
    using Repositorio.Util;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Threading;

    public partial class GerarDocumentoAutomatico
    {
        private void RemoveThreadListaDespesaOperacional(LogIncluir plog)
        {
            try
            {
                // Iterates over a ToList copy, so calling Remove on the shared list does not
                // disturb the enumeration.
                foreach (ControleEmissao item in ControleExecucaoThreadDespesaOperacional.ToList())
                {
                    if (!item.thrd.IsAlive)
                    {
                        if (plog != null)
                        {
                            plog.GravarLog(Maintenance.Enums.enuTipoLog.Debug, "RemoveThreadListaDespesaOperacional", item.processo, item.controle, null, null, null, null, null, null, null, null, "REMOVIDO");
                        }
                        ControleExecucaoThreadDespesaOperacional.Remove(item);
                    }
                    else if (this.bNonStop == false)
                    {
                        // When the service is stopping, this blocks until the live thread ends, so
                        // the thread is removed only once it has finished. While the service runs,
                        // live threads stay in the list for a later pass.
                        item.thrd.Join();
                        ControleExecucaoThreadDespesaOperacional.Remove(item);
                    }
                }
            }
            catch (Exception erro)
            {
                // Failures are only logged. The method returns normally, and items not yet visited
                // stay in the list.
                if (plog != null)
                {
                    plog.GravarLog(Maintenance.Enums.enuTipoLog.Error, "RemoveThreadListaDespesaOperacional", null, null, null, null, null, null, null, null, null, null, null,
                        null, null, null, erro, GerarDocumentoAutomatico.EventoWindowsLog, GerarDocumentoAutomatico.EventoWindowsFonte);
                }
            }
        }

        private void ThreadFaturaBaixa(int pGrupo, int pEmpresa)
        {
            try
            {
                // The flag is checked again after each pass. Clearing it lets the current pass
                // finish and skips the sleep.
                while (this.bNonStop)
                {
                    // Each pass gets its own transaction, disposed at the end of the using block,
                    // so one pass's work is kept apart from the next.
                    using (Transacao Tran = new Transacao())
                    {
                        LogIncluir Log = new LogIncluir(Maintenance.Enums.enuCodigoServico.FensaBex, GerarDocumentoAutomatico.EventoWindowsLog,
                            GerarDocumentoAutomatico.EventoWindowsFonte, Tran.getContext());
                        // Routes the transaction's procedure logging to this pass's log object.
                        Tran.SetProcedureLog(Log.GravaLog);

                        ProcessarFaturaBaixa(pGrupo, pEmpresa, Tran, Log);
                    }
                    if (this.bNonStop == true)
                        Thread.Sleep(this.BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoFaturaBaixa));

                }
            }
            catch (Exception erro)
            {
                // The catch sits outside the loop, so any exception that reaches it ends this
                // thread for good, for example one from creating the transaction or reading the
                // wait time. It is written straight to the Windows event log because no LogIncluir
                // is available here.
                EventoWindows.GravarEvento(GerarDocumentoAutomatico.EventoWindowsLog, GerarDocumentoAutomatico.EventoWindowsFonte, null,
                    EventLogEntryType.Error, erro);
            }
        }

        public void ProcessarFaturaBaixa(int pGrupo, int pEmpresa, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (fatura_baixaloteRepositorio FaturaBaixaLoteRepositorio = new fatura_baixaloteRepositorio(pTransacao.getContext()))
                {
                    // All rows are loaded before the first one is processed. Errors for a single
                    // row are caught inside EfetuarBaixaFatura, so one failing row does not stop
                    // the rest.
                    foreach (fatura_baixalote fat in FaturaBaixaLoteRepositorio.BuscarFaturaBaixaLote(pGrupo, pEmpresa).ToList())
                    {
                        EfetuarBaixaFatura(fat, pTransacao, plog);
                    }
                }
            }
            catch (Exception erro)
            {
                // plog is used here without a null check, so callers must pass a log.
                plog.GravarLog(Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ProcessarFaturaBaixa", null, null, null, pGrupo, pEmpresa, null, null, null, null, null, null, null,
                        null, null, erro, GerarDocumentoAutomatico.EventoWindowsLog, GerarDocumentoAutomatico.EventoWindowsFonte);
            }
        }

        private void EfetuarBaixaFatura(fatura_baixalote pFatura_BaixaLote, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // A missing user code falls back to user 1. For example, codigousuario 7 gives 7
                // and null gives 1.
                int xUsuario = (pFatura_BaixaLote.codigousuario == null) ? 1 : Convert.ToInt32(pFatura_BaixaLote.codigousuario);
                // The function receives filialdocumento and unidadedocumento, while the log
                // entries below record filial and unidade.
                fnc_fatura_baixalote_processar retorno = new fnc_fatura_baixalote_processarFuncao(pTransacao.getContext())
                           .Executar("LIQUIDACAO", xUsuario, Convert.ToInt32(pFatura_BaixaLote.grupo), Convert.ToInt32(pFatura_BaixaLote.empresa),
                                    Convert.ToInt32(pFatura_BaixaLote.filialdocumento), Convert.ToInt32(pFatura_BaixaLote.unidadedocumento),
                                    pFatura_BaixaLote.id);

                // The function reports business failures through erro and mensagem instead of
                // throwing. Both outcomes are logged with the same batch keys, and only the log
                // level differs.
                if (retorno.erro == true)
                {

                    string repositorioMensagemErro = retorno.mensagem;

                    plog.GravarLog(Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".EfetuarBaixaFatura", repositorioMensagemErro, null, null,
                        pFatura_BaixaLote.grupo, pFatura_BaixaLote.empresa, pFatura_BaixaLote.filial, pFatura_BaixaLote.unidade, null, null, pFatura_BaixaLote.id);
                }
                else
                {
                    string repositorioMensagemErro = retorno.mensagem;

                    plog.GravarLog(Maintenance.Enums.enuTipoLog.Info, this.ToString() + ".EfetuarBaixaFatura", repositorioMensagemErro, null, null,
                        pFatura_BaixaLote.grupo, pFatura_BaixaLote.empresa, pFatura_BaixaLote.filial, pFatura_BaixaLote.unidade, null, null, pFatura_BaixaLote.id);
                }

            }
            catch (Exception erro)
            {
                // Exceptions, such as those from the conversions or the function call, are logged
                // with the batch id and swallowed, so the caller moves on to the next row.
                plog.GravarLog(Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".EfetuarBaixaFatura", null, null, null, pFatura_BaixaLote.grupo, pFatura_BaixaLote.empresa,
                    pFatura_BaixaLote.filial, pFatura_BaixaLote.unidade, null, null, pFatura_BaixaLote.id, null, null, null, null, erro, GerarDocumentoAutomatico.EventoWindowsLog,
                    GerarDocumentoAutomatico.EventoWindowsFonte);
            }
        }
    }
}
