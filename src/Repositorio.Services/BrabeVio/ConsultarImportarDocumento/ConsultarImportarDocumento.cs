/*
 * Schedules and supervises background threads that consult and import electronic documents, and
 * runs the per-configuration HBSIS import. Each call to ExecutarProcedimento opens a transaction,
 * loads or periodically reloads the shared ParametroSistema and prunes finished threads through
 * RemoveThreadLista. It then starts at most one thread per process and control key recorded in
 * ControleExecucaoThread. Each HBSIS thread opens its own transaction and log, picks the days to
 * query, obtains a session id when missing and imports day by day. On success in specific-date
 * mode it advances or clears the stored date. The HBSIS threads read ParametroSistema, which
 * ExecutarProcedimento assigns before starting them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using System.Threading;
using Repositorio.Services.Maintenance;

namespace Repositorio.Services.BrabeVio
{
    /// <summary> 
    /// Controle das threads de consulta e importação de documentos eletrônicos
    /// </summary> 
    public partial class ConsultarImportarDocumento
    {
        #region Atributos
        /// <summary>
        /// Filled by ProcessarImportacaoHBSIS from ParametroSistema according to the
        /// configuration's environment; it is held per instance, so every HBSIS thread started by
        /// this object writes the same field.
        /// </summary>
        string cUrlWebServiceAutenticacao;
        string cUrlWebServiceConsultaDownloadCTe;
        /// <summary>
        /// Moment ParametroSistema was created or last reloaded; compared against
        /// TempoPadraoParametrosRecarregar minutes to decide the next reload.
        /// </summary>
        DateTime dtHoraCarregamentoParametro;
        /// <summary>
        /// Created on the first ExecutarProcedimento call and reused afterwards; if a caller
        /// assigns it beforehand, the reload timer still holds DateTime's default, so the first
        /// check reloads at once.
        /// </summary>
        public Services.Maintenance.IDEEService ParametroSistema = null;
        #endregion

        #region Metodos
        /// <summary>
        /// Each call performs one pass of parameter upkeep, thread cleanup and thread starting, and
        /// returns without waiting for the threads it starts; the duplicate check on
        /// ControleExecucaoThread is what keeps repeated calls from starting a second thread for
        /// the same key.
        /// </summary>
        public void ExecutarProcedimento()
        {
            try
            {
                // This transaction's context is used for parameter loading, the last-execution
                // update and reading integration configurations; the started threads do not
                // receive it and open their own.
                using (Transacao tCore = new Transacao())
                {
                    #region Carregar Parametros
                    //CRIAR LOG
                    LogIncluir plog = null;
                    // Failures in log setup or parameter loading are logged and the pass
                    // continues, so thread cleanup and starting still run with whatever
                    // ParametroSistema holds.
                    try
                    {
                        plog = new LogIncluir(Services.Maintenance.Enums.enuCodigoServico.IDEEService, EventoWindowsLog, EventoWindowsFonte, tCore.getContext());

                        // Hands the log's write method to the transaction.
                        tCore.SetProcedureLog(plog.GravaLog);

                        if (ParametroSistema == null)
                        {
                            //SE PARAMETRO SISTEMA NULO, CRIAR INSTANCIA DO PARAMETRO SISTEMA
                            ParametroSistema = new Services.Maintenance.IDEEService(EventoWindowsLog, EventoWindowsFonte, tCore.getContext());
                            dtHoraCarregamentoParametro = DateTime.Now;
                        }
                        else
                        {
                            var culture = new System.Globalization.CultureInfo("pt-BR");

                            //SE PARAMETRO SISTEMA CRIADO, VALIDAR TEMPO PARA RECARGA
                            if ((DateTime.Now - dtHoraCarregamentoParametro) >= (new TimeSpan(0, ParametroSistema.TempoPadraoParametrosRecarregar, 0)))
                            {
                                ParametroSistema.CarregarParametros(tCore.getContext());
                                dtHoraCarregamentoParametro = DateTime.Now;
                            }
                        }

                        fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao fncAtualizaUltExec = new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(tCore.getContext());
                        // Passes the service code from the loaded parameters to the database
                        // function wrapper on every pass, including passes where no thread is
                        // started.
                        fncAtualizaUltExec.Executar(ParametroSistema.CodigoServico);
                    }
                    catch (Exception ex)
                    {
                        plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, ToString() + ".ExecutarProcedimento_ErroCarregarParametros", ex, true, EventoWindowsLog, EventoWindowsFonte);
                    }

                    //REMOVE THREADS FINALIZADAS
                    RemoveThreadLista(plog);
                    #endregion

                    #region HBSIS
                    // Finished threads were pruned just before this, so a process whose thread
                    // ended can be restarted in this same pass. Only configurations with
                    // tipointegracao 2 and ativo 1 get an HBSIS thread, one per configuration id.
                    using (integracaoxmlemitidoterceiro_xmlRepositorio rep = new integracaoxmlemitidoterceiro_xmlRepositorio(tCore.getContext()))
                    {
                        string cGefu = "";

                        // Busca as configurações cadastradas em integracaoxmlemitidoterceiro_xml
                        foreach (var integxmlemitxml in rep.Get(x => x.tipointegracao == 2 && x.ativo == 1).ToList())
                        {
                            // The configuration id becomes the control key, so two configurations
                            // never share a thread, and a configuration whose thread is still
                            // listed is skipped.
                            cGefu = string.Format("{0}", integxmlemitxml.id);

                            // Se não existe uma thread executando para a controle de empresa e filial então inicia a thread
                            if (ControleExecucaoThread.Where(x => x.processo == "HBSIS" && x.controle == cGefu).FirstOrDefault() == null)
                            {
                                ControleEmissao controleThread = new ControleEmissao();
                                controleThread.processo = "HBSIS";
                                controleThread.controle = cGefu;
                                controleThread.dtexecucao = DateTime.Now;
                                // The lambda captures the loop variable, which C# creates anew for
                                // each foreach iteration, so every thread gets its own
                                // configuration object. That object was loaded through the
                                // scheduler's context; the thread later reloads it by id through
                                // its own context before saving.
                                controleThread.thrd = new Thread(() => ThreadHBSIS(integxmlemitxml));
                                controleThread.thrd.Start();
                                // The entry is added after Start, so the thread is already running
                                // when it becomes visible to RemoveThreadLista.
                                ControleExecucaoThread.Add(controleThread);
                                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", pContexto: controleThread.processo, pChaveAcesso: controleThread.controle, pMensagem: "ADICIONADO");
                            }
                        }
                    }
                    #endregion

                    #region Multicte
                    // Se não existe uma thread executando para a controle de empresa e filial então inicia a thread
                    if (ControleExecucaoThread.Where(x => x.processo == "MULTICTE" && x.controle == "MULTICTE").FirstOrDefault() == null)
                    {
                        // Unlike the optional integrations below, this process and the third-party
                        // CT-e import are started on every pass without a parameter flag, each
                        // using a fixed key equal to its process name.
                        ControleEmissao controleThread = new ControleEmissao();
                        controleThread.processo = "MULTICTE";
                        controleThread.controle = "MULTICTE";
                        controleThread.dtexecucao = DateTime.Now;
                        controleThread.thrd = new Thread(() => ThreadMULTICTE(0, 0, 0, 0));
                        controleThread.thrd.Start();
                        ControleExecucaoThread.Add(controleThread);
                        plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", pContexto: controleThread.processo, pChaveAcesso: controleThread.controle, pMensagem: "ADICIONADO");
                    }
                    #endregion

                    #region Importar CTE Emitido Terceiro XML
                    // Se não existe uma thread executando para a controle de empresa e filial então inicia a thread
                    if (ControleExecucaoThread.Where(x => x.processo == "IMPORTARCTEEMITIDOTERCEIRO" && x.controle == "IMPORTARCTEEMITIDOTERCEIRO").FirstOrDefault() == null)
                    {
                        ControleEmissao controleThread = new ControleEmissao();
                        controleThread.processo = "IMPORTARCTEEMITIDOTERCEIRO";
                        controleThread.controle = "IMPORTARCTEEMITIDOTERCEIRO";
                        controleThread.dtexecucao = DateTime.Now;
                        controleThread.thrd = new Thread(() => ThreadImportarDocumentoEletronicoEmitido(0, 0, 0, 0));
                        controleThread.thrd.Start();
                        ControleExecucaoThread.Add(controleThread);
                        plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", pContexto: controleThread.processo, pChaveAcesso: controleThread.controle, pMensagem: "ADICIONADO");
                    }
                    #endregion

                    #region ZENRIVIK
                    // Each optional integration is started only while its flag in ParametroSistema
                    // is set; clearing a flag stops new starts but does not affect a thread
                    // already listed, which stays until it ends or RemoveThreadLista stops it.
                    if (ParametroSistema.HabilitarIntegracaoZENRIVIK)
                    {
                        // Se não existe uma thread executando para a integração então inicia a thread
                        if (ControleExecucaoThread.Where(x => x.processo == "INTERGRACAOVBLOG" && x.controle == "INTERGRACAOVBLOG").FirstOrDefault() == null)
                        {
                            ControleEmissao controleThread = new ControleEmissao();
                            controleThread.processo = "INTERGRACAOVBLOG";
                            controleThread.controle = "INTERGRACAOVBLOG";
                            controleThread.dtexecucao = DateTime.Now;
                            controleThread.thrd = new Thread(() => ThreadIntegracaoZENRIVIK(0, 0, 0, 0));
                            controleThread.thrd.Start();
                            ControleExecucaoThread.Add(controleThread);
                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", pContexto: controleThread.processo, pChaveAcesso: controleThread.controle, pMensagem: "ADICIONADO");
                        }
                    }
                    #endregion

                    #region Integração Emissão CT-e DrateVio com Projeto Medicina Segurança Senior
                    // Gated by its own flag; the key string INTERGRACAOSENIOR must match in both
                    // the lookup and the new entry for the duplicate check to work.
                    if (ParametroSistema.HabilitarIntegracaoMedicinaSegurancaSenior)
                    {
                        // Se não existe uma thread executando para a controle de empresa e filial então inicia a thread
                        if (ControleExecucaoThread.Where(x => x.processo == "INTERGRACAOSENIOR" && x.controle == "INTERGRACAOSENIOR").FirstOrDefault() == null)
                        {
                            ControleEmissao controleThread = new ControleEmissao();
                            controleThread.processo = "INTERGRACAOSENIOR";
                            controleThread.controle = "INTERGRACAOSENIOR";
                            controleThread.dtexecucao = DateTime.Now;
                            controleThread.thrd = new Thread(() => ThreadIntegracaoMedSegSenior(0, 0, 0, 0));
                            controleThread.thrd.Start();
                            ControleExecucaoThread.Add(controleThread);
                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", pContexto: controleThread.processo, pChaveAcesso: controleThread.controle, pMensagem: "ADICIONADO");
                        }
                    }
                    #endregion

                    #region CYVELOR
                    // Same single-key pattern, gated by the CYVELOR flag; the lookup and the entry
                    // use the same string.
                    if (ParametroSistema.HabilitarIntegracaoCYVELOR)
                    {
                        // Se não existe uma thread executando para a controle de empresa e filial então inicia a thread
                        if (ControleExecucaoThread.Where(x => x.processo == "INTERGRACAOCYVELOR" && x.controle == "INTERGRACAOCYVELOR").FirstOrDefault() == null)
                        {
                            ControleEmissao controleThread = new ControleEmissao();
                            controleThread.processo = "INTERGRACAOCYVELOR";
                            controleThread.controle = "INTERGRACAOCYVELOR";
                            controleThread.dtexecucao = DateTime.Now;
                            controleThread.thrd = new Thread(() => ThreadIntegracaoCYVELOR());
                            controleThread.thrd.Start();
                            ControleExecucaoThread.Add(controleThread);
                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", pContexto: controleThread.processo, pChaveAcesso: controleThread.controle, pMensagem: "ADICIONADO");
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                // Errors outside the parameter block, such as in reading configurations or
                // starting a thread, end the pass early; the remaining processes are checked again
                // on the next call.
                Repositorio.Util.EventoWindows.GravarEvento(ConsultarImportarDocumento.EventoWindowsLog, ConsultarImportarDocumento.EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Converts minutes to a TimeSpan; on an exception it writes a Windows event with message,
        /// inner exception and stack trace and returns a zero TimeSpan. Negative minutes give a
        /// negative span.
        /// </summary>
        private TimeSpan BuscaTempoPadrao(int TempoMinuto)
        {
            TimeSpan tempoSeg = new TimeSpan();
            try
            {
                tempoSeg = new TimeSpan(0, TempoMinuto, 0);
            }
            catch (Exception e)
            {
                String vMessage = e.Message == null ? "" : e.Message;
                String vInnerException = e.InnerException == null ? "" : e.InnerException.ToString();
                String vStackTrace = e.StackTrace == null ? "" : e.StackTrace;

                EventoWindows.GravarEvento("Ava_E", "BuscaTempoPadrao", String.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", vMessage, vInnerException, vStackTrace), System.Diagnostics.EventLogEntryType.Error);
            }
            return tempoSeg;
        }

        /// <summary>
        /// Walks a copy of the list so entries can be removed while iterating. Dead threads are
        /// dropped and logged as REMOVIDO. When bNonStop is false, live threads are stopped too:
        /// one in WaitSleepJoin gets Abort, then Join waits for it, and the entry is removed
        /// without a log line.
        /// </summary>
        public void RemoveThreadLista(LogIncluir plog)
        {
            try
            {
                foreach (var i in ControleExecucaoThread.ToList())
                {
                    if (!i.thrd.IsAlive)
                    {
                        // plog may be null when log creation failed in ExecutarProcedimento, so
                        // each use here is guarded.
                        if (plog != null)
                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", pContexto: i.processo, pChaveAcesso: i.controle, pMensagem: "REMOVIDO");

                        ControleExecucaoThread.Remove(i);
                    }
                    else if (!bNonStop)
                    {
                        if (i.thrd.ThreadState == ThreadState.WaitSleepJoin)
                        {
                            i.thrd.Abort();
                        }
                        // Join waits for any live thread, aborted or not, so a thread that keeps
                        // running keeps this caller blocked.
                        i.thrd.Join();

                        ControleExecucaoThread.Remove(i);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception stops the walk, so later entries stay in the list until the next
                // call.
                if (plog != null)
                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, "ControleExecucaoThread", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }
        #endregion

        #region THREAD HBSIS

        /// <summary> 
        /// Trata uma thread da integração HBSIS
        /// <param name="pIntegxmlemitxml">Configuração da integração a ser processada</param>
        /// </summary> 
        private void ThreadHBSIS(integracaoxmlemitidoterceiro_xml pIntegxmlemitxml)
        {
            // Each HBSIS thread owns its transaction and log, independent of the scheduler's
            // transaction, which may already be disposed while this thread runs.
            try
            {
                using (Transacao tCore = new Transacao())
                {
                    #region Carregar Parametros
                    //CRIAR LOG
                    LogIncluir plog = null;
                    plog = new LogIncluir(Services.Maintenance.Enums.enuCodigoServico.IDEEService, EventoWindowsLog, EventoWindowsFonte, tCore.getContext());
                    tCore.SetProcedureLog(plog.GravaLog);
                    #endregion

                    // Exceptions inside the import are logged there; anything escaping, including
                    // from its finally block, reaches the catch below and becomes a Windows event.
                    ProcessarImportacaoHBSIS(pIntegxmlemitxml, tCore, plog);
                }
            }
            catch (Exception ex)
            {
                Repositorio.Util.EventoWindows.GravarEvento(ConsultarImportarDocumento.EventoWindowsLog, ConsultarImportarDocumento.EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }

        /// <summary> 
        /// Processar importação dos documentos da integração HBSIS
        /// </summary> 
        private void ProcessarImportacaoHBSIS(integracaoxmlemitidoterceiro_xml pIntegxmlemitxml, Transacao pTransacao, LogIncluir plog)
        {

            #region Variáveis de controle interno do método
            // Holds the days to query as yyyy-MM-dd strings, processed in insertion order.
            List<string> lstDatas = new List<string>();
            string cTextoLog = "";
            // Set only after every listed day has been imported without exception; it decides
            // whether the finally block touches the stored specific date.
            bool bProcessado = false;
            #endregion

            try
            {
                #region Define URL WebService conforme ambiente de execução homologação ou produção
                // Value 1 selects the production URLs; any other value, including 0, selects
                // homologation.
                if (pIntegxmlemitxml.ambienteemissao == 1)
                {
                    cUrlWebServiceAutenticacao = ParametroSistema.UrlProducaoWSUnidocsAutenticacao;
                    cUrlWebServiceConsultaDownloadCTe = ParametroSistema.UrlProducaoWSUnidocsConsultaDownloadCTe;
                }
                else
                {
                    cUrlWebServiceAutenticacao = ParametroSistema.UrlHomologWSUnidocsAutenticacao;
                    cUrlWebServiceConsultaDownloadCTe = ParametroSistema.UrlHomologWSUnidocsConsultaDownloadCTe;
                }
                #endregion

                #region Cria uma classe ws do serviço unidocs
                using (Repositorio.Services.WS.Unidocs.ConsultaDownloadCTe.WsConsultaDownloadCTe ws = new Repositorio.Services.WS.Unidocs.ConsultaDownloadCTe.WsConsultaDownloadCTe())
                {
                    ws.Url = cUrlWebServiceConsultaDownloadCTe;
                    ws.Timeout = ParametroSistema.TimeOutClientWebService;

                    filial filialEnvio = null;
                    using (filialRepositorio repFilial = new filialRepositorio(pTransacao.getContext()))
                    {
                        // May be null if no row matches; it is passed on as found to the session
                        // and import calls.
                        filialEnvio = repFilial.Find(pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial);
                    }

                    #region Definir período a ser buscar
                    var culture = new System.Globalization.CultureInfo("pt-BR");

                    // Specific-date mode queries only the stored date and requires it to be set; a
                    // missing date logs a warning and returns, and since bProcessado stays false
                    // the finally block changes nothing.
                    if (pIntegxmlemitxml.consultardataespecifica == 1)
                    {
                        if (pIntegxmlemitxml.dtdataespecifica == null)
                        {
                            cTextoLog = "Data específica para importação não definida.";
                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, ToString() + ".ImportarDocumentoEletronicoEmitidoHBSIS", cTextoLog, pGrupo: pIntegxmlemitxml.grupo, pEmpresa: pIntegxmlemitxml.empresa, pFilial: pIntegxmlemitxml.filial, pSeq_GerarDocumentoAutomatico: pIntegxmlemitxml.id);
                            return;
                        }

                        lstDatas.Add(pIntegxmlemitxml.dtdataespecifica.Value.ToString("yyyy-MM-dd", culture));
                    }
                    else
                    if (ParametroSistema.IntegracaoWS_BuscarDocumentoDiaAnterior)
                    {
                        #region Definir período a ser consultado no WS
                        // Today is always queried; yesterday is added too while the clock is at or
                        // before 11:59 AM. At 09:30 the list is today then yesterday; at 14:00 it
                        // is today only.
                        DateTime data2 = DateTime.Now;
                        DateTime dataParaBuscarDiaAnterior = DateTime.Now;
                        DateTime pDataLimiteConsultaDiaAtual;

                        // The limit is built by formatting today's date in pt-BR and parsing it
                        // back with the time appended; TryParse is called without a culture, so
                        // the thread's current culture decides how it is read, and if parsing
                        // fails the limit stays at DateTime.MinValue and only today is queried.
                        DateTime.TryParse(DateTime.Now.ToString("dd/MM/yyyy", culture) + " 11:59 AM", out pDataLimiteConsultaDiaAtual);

                        lstDatas.Add(data2.ToString("yyyy-MM-dd", culture));

                        if (pDataLimiteConsultaDiaAtual >= dataParaBuscarDiaAnterior)
                        {
                            dataParaBuscarDiaAnterior = dataParaBuscarDiaAnterior.AddDays(-1);
                            lstDatas.Add(dataParaBuscarDiaAnterior.ToString("yyyy-MM-dd", culture));
                        }
                        #endregion
                    }
                    else
                    {
                        #region BUSCAR SOMENTE DIA ANTERIOR IMPRETERIVELMENTE
                        // Exactly one day is queried: yesterday while the clock is at or before
                        // 02:00 AM, otherwise today. At 01:30 the list holds yesterday; at 08:00
                        // it holds today.
                        DateTime data1 = DateTime.Now;
                        DateTime dataLimiteConsultaDiaAtual;

                        // Built the same way as the 11:59 AM limit; if parsing fails, the limit is
                        // DateTime.MinValue, the comparison is false and today is queried.
                        DateTime.TryParse(DateTime.Now.ToString("dd/MM/yyyy", culture) + " 02:00 AM", out dataLimiteConsultaDiaAtual);

                        if (dataLimiteConsultaDiaAtual >= data1)
                        {
                            data1 = data1.AddDays(-1);
                        }

                        //Se necessário, faz tratamento para definir data e hora limite para busca do dia anterior;
                        lstDatas.Add(data1.ToString("yyyy-MM-dd", culture));
                        #endregion
                    }
                    #endregion

                    #region Percorrer período a ser consultado no WS

                    //Percorrer período a ser consultado no WS
                    foreach (string data in lstDatas)
                    {
                        #region Define sessão de acesso ao serviço REST do fornecedor
                        // The session id is fetched once and kept on the configuration object, so
                        // later days in the list reuse it; an empty result returns before any
                        // import and leaves bProcessado false. The finally block saves only the
                        // two date columns, not this id.
                        if (string.IsNullOrEmpty(pIntegxmlemitxml.idsessao))
                        {
                            pIntegxmlemitxml.idsessao = BuscarIDSessao(filialEnvio, pIntegxmlemitxml, pTransacao, plog);
                            if (string.IsNullOrEmpty(pIntegxmlemitxml.idsessao))
                                return;
                        }
                        #endregion
                        // Imports one day; the first argument is passed empty for every day.
                        ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador(string.Empty, data, pIntegxmlemitxml, filialEnvio, pTransacao, plog);
                    }
                    bProcessado = true;
                    #endregion
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Logged with the configuration's grupo, empresa, filial and id; an exception
                // thrown before bProcessado is set leaves the stored date unchanged.
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, ToString() + ".ProcessarImportacaoHBSIS", pGrupo: pIntegxmlemitxml.grupo, pEmpresa: pIntegxmlemitxml.empresa, pFilial: pIntegxmlemitxml.filial, pSeq_GerarDocumentoAutomatico: pIntegxmlemitxml.id, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
            finally
            {
                // Only specific-date mode after a complete pass changes the stored configuration.
                if (pIntegxmlemitxml.consultardataespecifica == 1 && bProcessado)
                {
                    using (integracaoxmlemitidoterceiro_xmlRepositorio repIntegXmlEmitidoTerceiro = new integracaoxmlemitidoterceiro_xmlRepositorio(pTransacao.getContext()))
                    {
                        // Reloaded by id through this thread's context, so the change is applied
                        // to the stored row rather than to the object passed in from the
                        // scheduler.
                        var integracaoterceiro = repIntegXmlEmitidoTerceiro.Find(pIntegxmlemitxml.id);
                        if (integracaoterceiro != null)
                        {
                            #region Incrementar período da busca específica

                            if (integracaoterceiro.dtdataespecifica != null)
                            {
                                // A date before today moves forward one day, so repeated passes
                                // walk from an old date up to today; a date of today or later ends
                                // specific-date mode. Example: a date three days ago becomes two
                                // days ago after this pass, and after three more successful passes
                                // the mode is cleared.
                                if (integracaoterceiro.dtdataespecifica < DateTime.Today)
                                {
                                    cTextoLog = string.Format("Data específica incrementada: {0}.", integracaoterceiro.dtdataespecifica.Value.AddDays(1).ToString("dd/MM/yyyy"));
                                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, ToString() + ".ProcessarImportacaoHBSIS", cTextoLog, pGrupo: pIntegxmlemitxml.grupo, pEmpresa: pIntegxmlemitxml.empresa, pFilial: pIntegxmlemitxml.filial, pSeq_GerarDocumentoAutomatico: pIntegxmlemitxml.id);
                                    integracaoterceiro.dtdataespecifica = integracaoterceiro.dtdataespecifica.Value.AddDays(1);
                                }
                                else
                                {
                                    cTextoLog = "Data específica desmarcada.";
                                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, ToString() + ".ProcessarImportacaoHBSIS", cTextoLog, pGrupo: pIntegxmlemitxml.grupo, pEmpresa: pIntegxmlemitxml.empresa, pFilial: pIntegxmlemitxml.filial, pSeq_GerarDocumentoAutomatico: pIntegxmlemitxml.id);
                                    integracaoterceiro.consultardataespecifica = (int)Services.Maintenance.Enums.enuSimNao.Nao; //Não consultar
                                    integracaoterceiro.dtdataespecifica = null;
                                }

                                //Atualiza marcação para buscar data específica e também a data incrementada
                                repIntegXmlEmitidoTerceiro.Atualizar(integracaoterceiro, "consultardataespecifica", "dtdataespecifica");
                                // Atualizar names only the two columns consultardataespecifica and
                                // dtdataespecifica; SaveAll then persists them through this
                                // thread's transaction context.
                                repIntegXmlEmitidoTerceiro.SaveAll();
                            }
                            #endregion
                        }
                    }
                }
            }
        } 
        #endregion

    }
}
