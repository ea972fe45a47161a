/*
 * Runs background polling loops for GNRE batches and MDFe manifests, and starts one worker thread
 * per grupo/empresa/filial key. Each pass of a loop opens its own transaction and log, prunes
 * finished threads from that loop's control list, queries pending records, and starts a thread for
 * any key that has no entry in the list. Worker threads open their own transaction and log before
 * calling the processing method. For GNRE, processing reads the company configuration and calls a
 * web service once per batch. When bNonStop turns false, the prune routines join still-running
 * threads before removing them.
 */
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
using System.Threading;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        /// <summary>
        /// Prunes the auxiliary-data control list. A finished thread is logged as "REMOVIDO" (when
        /// plog is not null) and dropped. While bNonStop is false, a live thread is joined first,
        /// so the call blocks until that thread ends. A null plog is the shutdown form, in which
        /// nothing is logged.
        /// </summary>
        private void RemoveThreadListaDadosAuxiliares(LogIncluir plog)
        {
            try
            {
                // Iterates over a ToList snapshot so that Remove inside the loop does not
                // invalidate the enumeration of the live list.
                foreach (var controle in ControleExecucaoThreadDadosAuxiliares.ToList())
                {
                    if (!controle.thrd.IsAlive)
                    {
                        if (plog != null)
                            plog.GravarLog(Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThreadDadosAuxiliares", controle.processo, controle.controle, pCnpjCpfCodigoEmissor: "REMOVIDO");
                        ControleExecucaoThreadDadosAuxiliares.Remove(controle);
                    }
                    else if (!bNonStop)
                    {
                        // Join blocks until the thread exits; entries removed this way get no
                        // "REMOVIDO" log line.
                        controle.thrd.Join();
                        ControleExecucaoThreadDadosAuxiliares.Remove(controle);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the pass, and entries not yet visited stay in the list for
                // the next call.
                if (plog != null)
                    plog.GravarLog(Maintenance.Enums.enuTipoLog.Error, "ControleExecucaoThreadDadosAuxiliares", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// GNRE polling loop: it repeats while bNonStop is true and ProcessarGNRE is reached only
        /// through ThreadGNRE.
        /// </summary>
        void ExecutarProcedimentoGNRE()
        {
            // Holds the key "grupo.empresa.filial"; for example, grupo 1, empresa 2, filial 3
            // gives "1.2.3".
            string cGefu = "";

            try
            {
                while (bNonStop)
                {
                    using (Transacao transacao = new Transacao())
                    {
                        // The transaction and log are created per pass and disposed at the end of
                        // the using block, before the sleep.
                        LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                        transacao.SetProcedureLog(plog.GravaLog);

                        // Pruning before scheduling lets a key whose previous thread has finished
                        // be started again in this same pass.
                        RemoveThreadListaGNRE(plog);

                        // Example: with DiaAnteriorProcessarDocumento = 5, a pass at noon on day
                        // 10 reads only lotes whose dtinc is at or after noon on day 5.
                        DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);

                        using (documentoeletronicoloteRepositorio repoLote = new documentoeletronicoloteRepositorio(transacao.getContext()))
                        {
                            // Reads lotes with situacao 1 or 2 and tipodocumento 167, ordered by
                            // filial and then unidade.
                            List<documentoeletronicolote> lsLotes = repoLote.Get(x => (x.situacao == 1 || x.situacao == 2)
                                                          && x.tipodocumento == 167
                                                          && x.dtinc >= dtInclusaoFiltro).OrderBy(x => x.filial).ThenBy(x => x.unidade).ToList();

                            if (lsLotes.Count() > 0)
                            {
                                // GroupBy keeps groups in order of first appearance and keeps each
                                // group's lotes in their query order.
                                foreach (var item in lsLotes.GroupBy(x => new { x.grupo, x.empresa, x.filial }, (x, y) => new { Grupo = x.grupo, Empresa = x.empresa, Filial = x.filial, Item = y }))
                                {
                                    cGefu = String.Format("{0}.{1}.{2}", item.Grupo, item.Empresa, item.Filial);

                                    // A key already in the list is skipped, so this loop keeps at
                                    // most one GNRE thread per key. Lotes for that key are read
                                    // again on a later pass if they are still in situacao 1 or 2.
                                    if ((ControleExecucaoThreadGNRE.Where(p => p.controle == cGefu)).FirstOrDefault() == null)
                                    {
                                        //Trata os controles de execucao
                                        ControleEmissao controle = new ControleEmissao();
                                        controle.processo = "GNRE";
                                        controle.controle = cGefu;
                                        controle.dtexecucao = DateTime.Now;
                                        // The thread receives the lotes already loaded here. Since
                                        // C# 5, each foreach iteration has its own item, so each
                                        // lambda sees its own group.
                                        controle.thrd = new Thread(() => ThreadGNRE(item.Grupo, item.Empresa, item.Filial, item.Item.ToList()));
                                        controle.thrd.Start();
                                        ControleExecucaoThreadGNRE.Add(controle);

                                        plog.GravarLog(Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThreadGNRE", controle.processo, controle.controle, pCnpjCpfCodigoEmissor: "ADICIONADO");
                                    }
                                }
                            }
                        }

                    } //Final Tranasacao

                    // Checked after every pass; when processarGNRE is false, the loop ends after a
                    // single pass.
                    if (!ParametroSistema.processarGNRE) //Variavel de parametro para nao ver parametro toda vez
                        break;

                    // The interval comes from BuscaTempoPadrao applied to TempoPadraoGNRE. The
                    // sleep is skipped when a stop was requested during the pass.
                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoGNRE));
                }

                //Remove Thread no encerramento do servico aguardando o termino das threads
                if (bNonStop == false)
                    RemoveThreadListaGNRE(null);

            }
            catch (Exception ex)
            {
                // Any exception escaping the loop ends GNRE polling for good. It is written only
                // to the Windows event log, because no transaction log exists at this level.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Worker entry point for one key. It uses its own transaction, separate from the polling
        /// pass that started it, and catches every exception so none escapes the thread.
        /// </summary>
        private void ThreadGNRE(int pGrupo, int pEmpresa, int pFilial, List<documentoeletronicolote> pDocEleLote)
        {
            try
            {
                using (Transacao transacao = new Transacao())
                {
                    LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                    transacao.SetProcedureLog(plog.GravaLog);

                    ProcessarGNRE(pGrupo, pEmpresa, pFilial, pDocEleLote, transacao, plog);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Looks up the configuration by grupo and empresa. If none exists, it logs an error and
        /// returns without touching any lote. Otherwise each lote in situacao 1 or 2 is sent to
        /// ProcessarLote with the configuration's web-service access key. ProcessarLote catches its
        /// own errors, so one failing lote does not stop the rest.
        /// </summary>
        public void ProcessarGNRE(int pGrupo, int pEmpresa, int pFilial, List<documentoeletronicolote> pDocEleLote, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (documentoeletronicoloteRepositorio repoLote = new documentoeletronicoloteRepositorio(pTransacao.getContext()))
                {
                    empresa_configuracao empConfig = null;
                    using (empresa_configuracaoRepositorio empConfigRepo = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                        empConfig = empConfigRepo.Find(pGrupo, pEmpresa);

                    if (empConfig == null)
                    {
                        String cMessage = String.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", pGrupo, pEmpresa);
                        plog.GravarLog(Maintenance.Enums.enuTipoLog.Error, ToString() + ".ProcessarGNRE", cMessage, null,
                            pGrupo: pGrupo, pEmpresa: pEmpresa, pFilial: pFilial);
                        return;
                    }

                    foreach (var docEleLote in pDocEleLote)
                    {
                        // Situacao values other than 1 and 2 match no case and are passed over.
                        switch (docEleLote.situacao)
                        {
                            case 1:
                                ProcessarLote(docEleLote, empConfig.chaveacessowebservicedocumentoeletronico, pTransacao, plog);
                                break;
                            case 2:
                                ProcessarLote(docEleLote, empConfig.chaveacessowebservicedocumentoeletronico, pTransacao, plog);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch only handles failures outside ProcessarLote, such as the
                // configuration lookup.
                plog.GravarLog(Maintenance.Enums.enuTipoLog.Error, ToString() + ".ProcessarGNRE", ex, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Sends one lote to the GNRE web service, identified by grupo, empresa, uf and numerolote.
        /// A reply with sucesso false is logged as a Warning with idsessao and mensagem. An
        /// exception is logged as an Error with only its message. The lote record is not changed
        /// here.
        /// </summary>
        private void ProcessarLote(documentoeletronicolote docele, String chaveAcessoWs, Transacao pTransacao, LogIncluir plog)
        {
            global::Services.WS.GNRE.Gnre wsGNRE = new global::Services.WS.GNRE.Gnre();
            
            try
            {
                // The path is appended directly, so cUrlWebService must end with a slash for the
                // URL to join correctly.
                wsGNRE.Url = cUrlWebService + "DrateVio/EDIWS/Gnre.asmx";
                global::Services.WS.GNRE.RetornoWSDrateVio lRetorno = wsGNRE.ProcessarLoteGNRE(chaveAcessoWs, docele.grupo, docele.empresa, docele.uf, docele.numerolote);

                if (!lRetorno.sucesso)
                {
                    var cMessage = string.Format("Falha ao processar emissão de GNRE para o lote: {0} do Grupo: {1}, Empresa: {2} e UF: {3}. Sessão: {4}, Mensagem: {5}."
                                       , docele.numerolote, docele.grupo, docele.empresa, docele.uf, lRetorno.idsessao, lRetorno.mensagem);

                    // The lote's uf is written into the pCnpjCpfCodigoEmissor field of the log
                    // entry.
                    plog.GravarLog(Maintenance.Enums.enuTipoLog.Warning, ToString() + ".ProcessarLote", cMessage, null,
                        pTipoDocumento: docele.tipodocumento, pGrupo: docele.grupo, pEmpresa: docele.empresa, pNumeroSequencia: docele.numerolote, pCnpjCpfCodigoEmissor: docele.uf);
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(Maintenance.Enums.enuTipoLog.Error, ToString() + ".ProcessarLote", ex.Message, null,
                        pTipoDocumento: docele.tipodocumento, pGrupo: docele.grupo, pEmpresa: docele.empresa, pNumeroSequencia: docele.numerolote, pCnpjCpfCodigoEmissor: docele.uf);
            }
            finally
            {
                // The finally block disposes the proxy on success, on a failure reply and on an
                // exception.
                if (wsGNRE != null)
                    wsGNRE.Dispose();
            }
        }

        /// <summary>
        /// Same pruning as the auxiliary-data routine, but for the GNRE list. It runs with plog at
        /// the start of each pass, and with null at shutdown, where it joins every live thread.
        /// </summary>
        private void RemoveThreadListaGNRE(LogIncluir plog)
        {
            try
            {
                foreach (var controle in ControleExecucaoThreadGNRE.ToList())
                {
                    if (!controle.thrd.IsAlive)
                    {
                        if (plog != null)
                            plog.GravarLog(Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThreadGNRE", controle.processo, controle.controle, pCnpjCpfCodigoEmissor: "REMOVIDO");
                        ControleExecucaoThreadGNRE.Remove(controle);
                    }
                    else if (!bNonStop)
                    {
                        controle.thrd.Join();
                        ControleExecucaoThreadGNRE.Remove(controle);
                    }
                }
            }
            catch (Exception ex)
            {
                if (plog != null)
                    plog.GravarLog(Maintenance.Enums.enuTipoLog.Error, "ControleExecucaoThreadGNRE", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// MDFe polling loop with the same structure as the GNRE loop. The differences are the
        /// manifest query, a thread that receives only the key and not the records, and an interval
        /// built from TempoPadraoProcessamento and TipoIntervaloProcessamento.
        /// </summary>
        void ExecutarProcedimentoMDFe()
        {
            string cGefu = "";

            try
            {
                while (bNonStop)
                {
                    using (Transacao transacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                        transacao.SetProcedureLog(plog.GravaLog);

                        RemoveThreadListaMDFe(plog);

                        using (manifestoeletronicoRepositorio repoMDFE = new manifestoeletronicoRepositorio(transacao.getContext()))
                        {
                            DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);

                            List<manifestoeletronico> lsMdfe;

                            // When processarSomenteTipoInclusaoEspecifica is set, only
                            // TipoInclusaoMDFe is queried; otherwise the type filter is passed as
                            // null.
                            if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                                lsMdfe = repoMDFE.BuscarMDFePorTipoInclusao(ParametroSistema.TipoInclusaoMDFe, dtInclusaoFiltro);
                            else
                                lsMdfe = repoMDFE.BuscarMDFePorTipoInclusao(null, dtInclusaoFiltro);

                            if (lsMdfe.Count() > 0)
                            {
                                // Here the grouping only yields the distinct keys, because the
                                // manifests themselves are not handed to the thread.
                                foreach (var item in lsMdfe.GroupBy(x => new { x.grupo, x.empresa, x.filial }, (x, y) => new { Grupo = x.grupo, Empresa = x.empresa, Filial = x.filial, Item = y }))
                                {
                                    cGefu = String.Format("{0}.{1}.{2}", item.Grupo, item.Empresa, item.Filial);


                                    //Trata os controles de execucao
                                    if ((ControleExecucaoThreadMDFe.Where(p => p.controle == cGefu)).FirstOrDefault() == null)
                                    {
                                        ControleEmissao controle = new ControleEmissao();
                                        controle.processo = "MDFE";
                                        controle.controle = cGefu;
                                        controle.dtexecucao = DateTime.Now;
                                        // Only grupo, empresa and filial are passed, so the thread
                                        // works from the key alone.
                                        controle.thrd = new Thread(() => ThreadMDFe(item.Grupo, item.Empresa, item.Filial));
                                        controle.thrd.Start();
                                        ControleExecucaoThreadMDFe.Add(controle);

                                        plog.GravarLog(Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThreadMDFe", controle.processo, controle.controle, pCnpjCpfCodigoEmissor: "ADICIONADO");
                                    }
                                }
                            }
                        }
                    } //Final Tranasacao

                    // processarMDFe plays the same role as processarGNRE: when it is false, the
                    // loop runs a single pass.
                    if (!ParametroSistema.processarMDFe) //Variavel de parametro para nao ver parametro toda vez
                        break;

                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento, ParametroSistema.TipoIntervaloProcessamento));
                }

                //Remove Thread no encerramento do servico aguardando o termino das threads
                if (bNonStop == false)
                    RemoveThreadListaMDFe(null);
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Public worker entry point for one MDFe key. It opens its own transaction and log, and
        /// any exception goes to the Windows event log instead of leaving the thread.
        /// </summary>
        public void ThreadMDFe(int pGrupo, int pEmpresa, int pFilial)
        {
            try
            {
                using (Transacao transacao = new Transacao())
                {
                    LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                    transacao.SetProcedureLog(plog.GravaLog);

                    ProcessarMDFe(pGrupo, pEmpresa, pFilial, transacao, plog);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }
    }

}
