/*
 * Generates CTe records from pending automatic-document rows and processes the operational-expense
 * queue, each on work threads that open their own Transacao and LogIncluir. For documents,
 * ThreadConhecimento calls ProcessarConhecimento. It walks the queue rows in order and sends each
 * to a database function chosen by the row's origin and document type. It reads the queue again
 * after any collection step returns true. For expenses, ExecutarProcedimentoDespesaOperacional
 * polls a queue, groups rows by grupo and empresa, and starts a thread for each pair not already
 * registered in the shared ControleExecucaoThreadDespesaOperacional list; each thread runs
 * ProcessarDespesaOperacional over its rows. Errors returned by the database functions or thrown
 * by a step are written to the log through LogIncluir.
 */
namespace Repositorio.Services.GerarDocumentoAutomatico
{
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
    using System.Linq;
    using System.Threading;

    public partial class GerarDocumentoAutomatico
    {
        /// <summary>
        /// Thread entry point for one grupo/empresa/filial/unidade batch: it creates its own
        /// Transacao and a LogIncluir bound to that context, and registers GravaLog with the
        /// transaction before handing both to ProcessarConhecimento. Exceptions raised while
        /// creating or disposing these go straight to the Windows event log, because
        /// ProcessarConhecimento catches its own.
        /// </summary>
        private void ThreadConhecimento(int pGrupo,
                                        int pEmpresa,
                                        int? pFilial,
                                        int? pUnidade,
                                        List<Repositorio.Entidades.Repositorios.gerardocumentoautomatico> pGerarDocumentoAutomatico)
        {
            try
            {
                using (Transacao vTransacao = new Transacao())
                {
                    LogIncluir vProcLog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, vTransacao.getContext());
                    vTransacao.SetProcedureLog(vProcLog.GravaLog);
                    ProcessarConhecimento(pGrupo, pEmpresa, pFilial, pUnidade, pGerarDocumentoAutomatico, vTransacao, vProcLog);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Public so it can also run on a transaction and log supplied by the caller. It processes
        /// the given list first. It then reloads the pending rows for the same
        /// grupo/empresa/filial/unidade and processes them again, as long as the previous pass had
        /// at least one collection (Coleta) for which GerarCTeApartirColeta returned true. The loop
        /// ends after a pass in which no collection returns true.
        /// </summary>
        public void ProcessarConhecimento(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<Repositorio.Entidades.Repositorios.gerardocumentoautomatico> pGerarDocumentoAutomatico, Transacao pTransacao, LogIncluir plog)
        {
            // vProcessar keeps the while loop running. vPrimeiraVez is false only for the first
            // pass, which uses pGerarDocumentoAutomatico as passed in; once it is set, every later
            // pass reloads the list from the database.
            bool vProcessar = true;
            bool vPrimeiraVez = false;

            try
            {
                while (vProcessar)
                {
                    // Cleared at the start of each pass, so the loop stops unless a collection in
                    // this pass sets it again.
                    vProcessar = false;
                    if (vPrimeiraVez)
                    {
                        // Only rows with dtinc at or after this cutoff are reloaded; e.g. with
                        // DiaAnteriorGerarDocumento = 3 at 10:00 on the 10th, the cutoff is 10:00
                        // on the 7th.
                        DateTime vLimiteData = DateTime.Now.AddDays(ParametroSistema.DiaAnteriorGerarDocumento * -1);
                        using (gerardocumentoautomaticoRepositorio vGerarDocumentoAutomaticoRepositorio = new gerardocumentoautomaticoRepositorio(pTransacao.getContext()))
                        {
                            // The reload keeps rows with the batch's grupo, empresa, filial and
                            // unidade, at least one of the three generation flags equal to 1,
                            // gerarprogramacaoembarquevazio equal to 3, 4 or 5, and dtinc within
                            // the cutoff. Ordering by sequencia keeps queue order. The result
                            // replaces the parameter, so the foreach walks the fresh list.
                            pGerarDocumentoAutomatico = vGerarDocumentoAutomaticoRepositorio
                                .Get(x => x.grupo == pGrupo &&
                                          x.empresa == pEmpresa &&
                                          x.filial == pFilial &&
                                          x.unidade == pUnidade &&
                                          (x.gerarconhecimento == 1 || x.gerarnotafiscalservico == 1 || x.gerarredespachorecebido == 1) &&
                                          new List<int>() { 3, 4, 5 }.Contains(x.gerarprogramacaoembarquevazio) &&
                                          x.dtinc >= vLimiteData)
                                .OrderBy(x => x.sequencia).ToList();
                        }
                    }

                    // Rows with origem 1 are dispatched on tipodocumento and rows with origem 2 go
                    // to the XML path; any other origem is passed over without a log entry. The
                    // continue statements inside the switch advance this foreach.
                    foreach (Repositorio.Entidades.Repositorios.gerardocumentoautomatico pDocArquivo in pGerarDocumentoAutomatico)
                    {
                        if (pDocArquivo.origem == 1)
                        {
                            switch (pDocArquivo.tipodocumento)
                            {
                                case (int)enuDocumentoAutomatico.Coleta: //COLETA
                                    // A true result triggers another pass with a reloaded list,
                                    // but the rest of the current list is still processed first.
                                    if (GerarCTeApartirColeta(pDocArquivo, pTransacao, plog))
                                    {
                                        vProcessar = true;
                                        vPrimeiraVez = true;
                                    }
                                    continue;
                                case 138: //XML CLIENTE
                                    // The result is not checked, so this case never causes a
                                    // reload.
                                    GerarCTeApartirNotaFiscalClienteXML(pDocArquivo, pTransacao, plog);
                                    continue;
                                default:
                                    {
                                        // An unknown type is logged as a warning and skipped, so
                                        // one unsupported row does not stop the others.
                                        string vMensagem = $"Tipo de documento: {pDocArquivo.tipodocumento}, não implementado.";
                                        plog.GravarLog(enuTipoLog.Warning, $"{ToString()}.ProcessarConhecimento",
                                            pContexto: vMensagem,
                                            pGrupo: pDocArquivo.grupo,
                                            pEmpresa: pDocArquivo.empresa,
                                            pFilial: pDocArquivo.filial,
                                            pUnidade: pDocArquivo.unidade);
                                    }
                                    continue;
                            };
                        }
                        else if (pDocArquivo.origem == 2) //XML
                        {
                            // This path returns nothing, so it never causes a reload.
                            GerarCTeApartirXML(pDocArquivo, pTransacao, plog);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches any exception escaping the loop, including one from the reload query.
                // The remaining rows and passes are then abandoned, and the error is logged with
                // the batch keys.
                plog.GravarLog(enuTipoLog.Error, $"{ToString()}.ProcessarConhecimento",
                                    pMensagem: null,
                                    pContexto: null,
                                    pGrupo: pGrupo,
                                    pEmpresa: pEmpresa,
                                    pFilial: pFilial,
                                    pUnidade: pUnidade,
                                    ex: ex,
                                    pEventoWindowsLog: EventoWindowsLog,
                                    pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Runs the database function for one client-XML row and logs the error rows of its result;
        /// rows without erro produce no log entry. The nullable keys and numero are read with
        /// .Value, so a null in any of them throws before the call and is logged by the catch
        /// below.
        /// </summary>
        private void GerarCTeApartirNotaFiscalClienteXML(gerardocumentoautomatico gerardocaut, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // The function object is bound to the shared transaction's context and disposed
                // after its rows are read.
                using (fnc_gerar_cte_apartir_notafiscalclientexmlFuncao vfnc = new fnc_gerar_cte_apartir_notafiscalclientexmlFuncao(pTransacao.getContext()))
                {
                    // filial and unidade are passed twice, once in the first key group and again
                    // after numero. ToList materialises all result rows before the loop starts.
                    foreach (var vItem in vfnc.Executar(gerardocaut.grupo.Value,
                                                       gerardocaut.empresa.Value,
                                                       gerardocaut.filial.Value,
                                                       gerardocaut.unidade.Value,
                                                       gerardocaut.numero.Value,
                                                       gerardocaut.filial.Value,
                                                       gerardocaut.unidade.Value,
                                                       gerardocaut.usuariocodigoemissor,
                                                       gerardocaut.sequencia).ToList())
                    {
                        // Error with no CTe generated: logged against the source row, using its
                        // own keys and type 138, the same code the dispatch switch uses for this
                        // case.
                        if (vItem.erro && !vItem.geradoconhecimento)
                        {
                            string vMensagem = $"Retorno método \"fnc_gerar_cte_apartir_notafiscalclientexml\" paramêtros({gerardocaut.grupo},{gerardocaut.empresa},{gerardocaut.filial},{gerardocaut.unidade},{gerardocaut.diferenciadornumero},{gerardocaut.serie},{gerardocaut.numero},{gerardocaut.filial},{gerardocaut.unidade},{gerardocaut.usuariocodigoemissor},{gerardocaut.sequencia}): " + vItem.mensagem;
                            plog.GravarLog(enuTipoLog.Error, $"{ToString()}.GerarCTeApartirNotaFiscalClienteXML",
                                                pMensagem: vMensagem,
                                                pContexto: vItem.exceptioncontext,
                                                pTipoDocumento: 138,
                                                pGrupo: gerardocaut.grupo,
                                                pEmpresa: gerardocaut.empresa,
                                                pFilial: gerardocaut.filial,
                                                pUnidade: gerardocaut.unidade,
                                                pDiferenciadorNumero: null,
                                                pSerie: null,
                                                pNumeroSequencia: gerardocaut.numero,
                                                pCnpjCpfCodigoEmissor: null,
                                                pDtEmissao: null,
                                                pSeq_GerarDocumentoAutomatico: gerardocaut.sequencia);
                        }
                        else if (vItem.erro && vItem.geradoconhecimento)
                        {
                            // Error after a CTe was generated: logged against the generated
                            // document, with keys taken from the result row. The type is 10 when
                            // gerarnotafiscalservico is 1, otherwise 6.
                            string vMensagem = $"Retorno método \"fnc_gerar_cte_apartir_notafiscalclientexml\" paramêtros({gerardocaut.grupo},{gerardocaut.empresa},{gerardocaut.filial},{gerardocaut.unidade},{gerardocaut.diferenciadornumero},{gerardocaut.serie},{gerardocaut.numero},{gerardocaut.filial},{gerardocaut.unidade},{gerardocaut.usuariocodigoemissor},{gerardocaut.sequencia}): " + vItem.mensagem;
                            plog.GravarLog(enuTipoLog.Error, $"{ToString()}.GerarCTeApartirNotaFiscalClienteXML",
                                                pMensagem: vMensagem,
                                                pContexto: vItem.exceptioncontext,
                                                pTipoDocumento: gerardocaut.gerarnotafiscalservico == 1 ? 10 : 6,
                                                pGrupo: vItem.grupo,
                                                pEmpresa: vItem.empresa,
                                                pFilial: vItem.filial,
                                                pUnidade: vItem.unidade,
                                                pDiferenciadorNumero: vItem.diferenciadornumero,
                                                pSerie: vItem.serie,
                                                pNumeroSequencia: vItem.numero,
                                                pCnpjCpfCodigoEmissor: null,
                                                pDtEmissao: null,
                                                pSeq_GerarDocumentoAutomatico: gerardocaut.sequencia);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception thrown while calling the function or reading its rows is logged
                // with the source row's keys and sequencia; the caller then moves on to the next
                // row.
                plog.GravarLog(enuTipoLog.Error, $"{ToString()}.GerarCTeApartirNotaFiscalClienteXML",
                                    pMensagem: null,
                                    pContexto: null,
                                    pGrupo: gerardocaut.grupo,
                                    pEmpresa: gerardocaut.empresa,
                                    pFilial: gerardocaut.filial,
                                    pUnidade: gerardocaut.unidade,
                                    pDiferenciadorNumero: null,
                                    pSerie: null,
                                    pNumeroSequencia: null,
                                    pCnpjCpfCodigoEmissor: null,
                                    pDtEmissao: null,
                                    pSeq_GerarDocumentoAutomatico: gerardocaut.sequencia,
                                    ex: ex,
                                    pEventoWindowsLog: EventoWindowsLog,
                                    pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Runs fnc_gerar_cte_apartir_xml for one row identified by its access key and logs the
        /// outcome: an error carries only the key and sequencia, while a success is logged against
        /// the generated document.
        /// </summary>
        private void GerarCTeApartirXML(gerardocumentoautomatico gerardocaut, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (Repositorio.DAL.Repositorios.gerardocumentoautomaticoRepositorio vgerardocumentoautomaticoRepositorio = new Repositorio.DAL.Repositorios.gerardocumentoautomaticoRepositorio(pTransacao.getContext()))
                {
                    // Seven positional arguments in call order: grupo, empresa, filial, unidade,
                    // chaveacesso, usuariocodigoemissor, sequencia. For the nullable grupo,
                    // empresa, filial and unidade, a missing value becomes an empty string through
                    // ToString.
                    string[] parametros = new string[7];
                    parametros[0] = gerardocaut.grupo.ToString();
                    parametros[1] = gerardocaut.empresa.ToString();
                    parametros[2] = gerardocaut.filial.ToString();
                    parametros[3] = gerardocaut.unidade.ToString();
                    // The key is the only text argument: it is wrapped in single quotes with each
                    // embedded quote doubled, so a key such as ab'c is sent as 'ab''c'.
                    parametros[4] = "'" + gerardocaut.chaveacesso.ToString().Replace("'", "''") + "'";
                    parametros[5] = gerardocaut.usuariocodigoemissor.ToString();
                    parametros[6] = gerardocaut.sequencia.ToString();

                    // Only the first result row is used.
                    var vItem = vgerardocumentoautomaticoRepositorio.ExecuteProc<fnc_gerar_cte_apartir_xml>("fnc_gerar_cte_apartir_xml", parametros).FirstOrDefault();
                    // On error the log carries the message, the exception context, the access key
                    // and sequencia; all company keys are left null.
                    if (vItem.erro)
                    {
                        string vMensagem = $"Retorno método \"fnc_gerar_cte_apartir_xml\" paramêtros({gerardocaut.grupo},{gerardocaut.empresa},{gerardocaut.filial},{gerardocaut.unidade},{gerardocaut.chaveacesso},{gerardocaut.usuariocodigoemissor},{gerardocaut.sequencia}): " + vItem.mensagem;
                        plog.GravarLog(enuTipoLog.Error, $"{ToString()}.GerarCTeApartirXML",
                                            pMensagem: vMensagem,
                                            pContexto: vItem.exceptioncontext,
                                            pTipoDocumento: null,
                                            pGrupo: null,
                                            pEmpresa: null,
                                            pFilial: null,
                                            pUnidade: null,
                                            pDiferenciadorNumero: null,
                                            pSerie: null,
                                            pNumeroSequencia: null,
                                            pCnpjCpfCodigoEmissor: null,
                                            pDtEmissao: null,
                                            pChaveAcesso: gerardocaut.chaveacesso,
                                            pSeq_GerarDocumentoAutomatico: gerardocaut.sequencia);
                    }
                    else
                    {
                        // Success is logged with type 6 and the generated document's keys, read
                        // with .Value from the result row; a null there throws and is logged by
                        // the catch instead.
                        string vMensagem = $"Retorno: {vItem.mensagem}";
                        plog.GravarLog(enuTipoLog.Success, $"{ToString()}.GerarCTeApartirXML",
                                            pMensagem: vMensagem,
                                            pContexto: null,
                                            pTipoDocumento: 6,
                                            pGrupo: vItem.grupo.Value,
                                            pEmpresa: vItem.empresa.Value,
                                            pFilial: vItem.filial.Value,
                                            pUnidade: vItem.unidade.Value,
                                            pDiferenciadorNumero: vItem.diferenciadornumero.Value,
                                            pSerie: vItem.serie.Value,
                                            pNumeroSequencia: vItem.numero.Value,
                                            pCnpjCpfCodigoEmissor: null,
                                            pDtEmissao: null,
                                            pChaveAcesso: gerardocaut.chaveacesso,
                                            pSeq_GerarDocumentoAutomatico: gerardocaut.sequencia);
                    }
                }
            }
            catch (Exception ex)
            {
                // Same pattern as the client-XML path: the row's keys and sequencia are logged,
                // and the caller continues with the next row.
                plog.GravarLog(enuTipoLog.Error, $"{ToString()}.GerarCTeApartirXML",
                                    pMensagem: null,
                                    pContexto: null,
                                    pGrupo: gerardocaut.grupo,
                                    pEmpresa: gerardocaut.empresa,
                                    pFilial: gerardocaut.filial,
                                    pUnidade: gerardocaut.unidade,
                                    pDiferenciadorNumero: null,
                                    pSerie: null,
                                    pNumeroSequencia: null,
                                    pCnpjCpfCodigoEmissor: null,
                                    pDtEmissao: null,
                                    pSeq_GerarDocumentoAutomatico: gerardocaut.sequencia,
                                    ex: ex,
                                    pEventoWindowsLog: EventoWindowsLog,
                                    pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Polling loop for the operational-expense queue. It runs while bNonStop is true, or for a
        /// single pass when HabilitarDespesaOperacional is false. Each pass opens its own
        /// transaction, prunes ControleExecucaoThreadDespesaOperacional, reads the queue and starts
        /// a worker thread for each grupo/empresa pair not already registered. That list is the
        /// only check that prevents a second thread for the same pair.
        /// </summary>
        public void ExecutarProcedimentoDespesaOperacional()
        {
            // Holds the grupo.empresa key of the group being checked.
            string vMask = "";
            try
            {
                while (bNonStop)
                {
                    using (Transacao vTransacao = new Transacao())
                    {
                        LogIncluir vProcLog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, vTransacao.getContext());
                        vTransacao.SetProcedureLog(vProcLog.GravaLog);

                        //Remove thread já existente.
                        RemoveThreadListaDespesaOperacional(vProcLog);

                        //Processa aqueles que ainda não foi iniciado
                        using (var vrepOrigem = new Repositorio.DAL.Repositorios.despesaoperacionalRepositorio(vTransacao.getContext()))
                        {
                            // Same cutoff rule as the document reload: now minus
                            // DiaAnteriorGerarDocumento days.
                            DateTime vlimitedata = DateTime.Now.AddDays(ParametroSistema.DiaAnteriorGerarDocumento * -1);
                            List<Repositorio.Entidades.Repositorios.despesaoperacional> vDocumentos = vrepOrigem.BuscarFilaDespesaOperacional(vlimitedata).ToList();
                            if (vDocumentos.Count() > 0)
                            {
                                // Groups the queue rows so each worker gets every row of one grupo
                                // and empresa; x keeps the group itself for handing to the thread.
                                foreach (var item in vDocumentos.GroupBy(x => new { x.grupo, x.empresa }).Select(x => new { Grupo = x.Key.grupo, Empresa = x.Key.empresa, x }))
                                {
                                    // Key format is grupo.empresa, e.g. grupo 1 and empresa 20
                                    // give "1.20"; it is compared with the controle of the
                                    // registered entries.
                                    vMask = $"{item.Grupo}.{item.Empresa}";
                                    // A pair with a registered entry gets no new thread on this
                                    // pass.
                                    if (ControleExecucaoThreadDespesaOperacional.Where(x => x.controle == vMask).FirstOrDefault() == null)
                                    {
                                        ControleEmissao vControl = new ControleEmissao();
                                        vControl.processo = "DESPESAOPERACIONAL";
                                        vControl.controle = vMask;
                                        vControl.dtexecucao = DateTime.Now;
                                        // The lambda captures this iteration's item, so each
                                        // thread receives its own group's rows; the ToList inside
                                        // it runs on the worker thread.
                                        vControl.thrd = new Thread(() => ThreadFaturaDespesaOperacional(item.Grupo, item.Empresa, item.x.ToList()));
                                        // The worker builds its own Transacao, so it does not use
                                        // this pass's transaction, which is disposed at the end of
                                        // the using.
                                        vControl.thrd.Start();
                                        // Registration is what the check above tests on later
                                        // passes.
                                        ControleExecucaoThreadDespesaOperacional.Add(vControl);
                                        vProcLog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadDespesaOperacional", pMensagem: vControl.processo,
                                                                    pContexto: vControl.controle, pCnpjCpfCodigoEmissor: "ADICIONADO");
                                    }
                                }
                            }
                        }
                    }

                    // With the feature disabled, the loop exits after this one pass; threads
                    // already started keep running, but polling stops.
                    if (!ParametroSistema.HabilitarDespesaOperacional) break;
                    // bNonStop is checked again, so a stop request made during the pass skips the
                    // wait.
                    if (bNonStop) Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoDespesaOperacional));
                }
                // After a stop the list is pruned once more, with no log passed, because each
                // pass's LogIncluir is already out of scope.
                if (!bNonStop) RemoveThreadListaDespesaOperacional(null);
            }
            catch (Exception ex)
            {
                // Any exception ends the polling loop entirely; it goes to the Windows event log
                // because no LogIncluir is in scope here.
                EventoWindows.GravarEvento(Repositorio.Services.GerarDocumentoAutomatico.GerarDocumentoAutomatico.EventoWindowsLog,
                                            Repositorio.Services.GerarDocumentoAutomatico.GerarDocumentoAutomatico.EventoWindowsFonte,
                                            null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Worker-thread entry for one grupo/empresa group; like ThreadConhecimento, it builds its
        /// own Transacao and LogIncluir, so this database context is used only by this thread.
        /// </summary>
        private void ThreadFaturaDespesaOperacional(int pGrupo,
                                        int pEmpresa,
                                        List<Repositorio.Entidades.Repositorios.despesaoperacional> pDespesaOperacional)
        {
            try
            {
                using (Transacao vTransacao = new Transacao())
                {
                    LogIncluir vProcLog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, vTransacao.getContext());
                    vTransacao.SetProcedureLog(vProcLog.GravaLog);
                    ProcessarDespesaOperacional(pGrupo, pEmpresa, pDespesaOperacional, vTransacao, vProcLog);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Runs the processing function for each expense row in turn, using one function object and
        /// one transaction. Each row needs a matching queue row (filadespesaoperacional) to supply
        /// the user code; rows without one are logged and skipped. Failures are contained per row,
        /// so one bad row does not stop the rest.
        /// </summary>
        public void ProcessarDespesaOperacional(int pGrupo, int pEmpresa, List<Repositorio.Entidades.Repositorios.despesaoperacional> pDespesaOperacional, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (fnc_despesaoperacional_processar_servicoFuncao vfnc = new fnc_despesaoperacional_processar_servicoFuncao(pTransacao.getContext()))
                {
                    foreach (Repositorio.Entidades.Repositorios.despesaoperacional despesaOperacional in pDespesaOperacional)
                    {
                        try
                        {
                            // This instance is replaced by the query result below, which is null
                            // when no queue row matches.
                            Repositorio.Entidades.Repositorios.filadespesaoperacional filadespesaOperacional = new Entidades.Repositorios.filadespesaoperacional();
                            using (var vfilaDespesaOperacionalRep = new Repositorio.DAL.Repositorios.filadespesaoperacionalRepositorio(pTransacao.getContext()))
                            {
                                // Takes the first queue row whose iddespesaoperacional equals the
                                // expense id; any further matches are ignored.
                                filadespesaOperacional = vfilaDespesaOperacionalRep.Get(x => x.iddespesaoperacional == despesaOperacional.id).FirstOrDefault();
                            }

                            if (filadespesaOperacional == null)
                            {
                                string vMensagem = $"Não foi possível encontrar o registro na fila de emissão.";
                                plog.GravarLog(enuTipoLog.Error, $"{ToString()}.ProcessarDespesaOperacional",
                                                pMensagem: vMensagem, pTipoDocumento: 172, pGrupo: despesaOperacional.grupo,
                                                pEmpresa: despesaOperacional.empresa, pFilial: despesaOperacional.filialdocumento, pUnidade: despesaOperacional.unidadedocumento
                                                , pNumeroSequencia: despesaOperacional.id);
                                continue;
                            }

                            // The arguments are the queue row's usuariocodigo, then the expense's
                            // grupo, empresa, filialdocumento, unidadedocumento and id; only the
                            // first result row is read.
                            var item = vfnc.Executar(filadespesaOperacional.usuariocodigo, despesaOperacional.grupo, despesaOperacional.empresa, despesaOperacional.filialdocumento, despesaOperacional.unidadedocumento, despesaOperacional.id).FirstOrDefault();
                            // Either way the function's message is logged, as an error or at Debug
                            // level, tagged with type 172 and with the expense id as the sequence
                            // number.
                            if (item.erro)
                            {
                                string vMsg = item.mensagem;
                                plog.GravarLog(enuTipoLog.Error, $"{ToString()}.ProcessarDespesaOperacional",
                                                pMensagem: vMsg, pTipoDocumento: 172, pGrupo: despesaOperacional.grupo,
                                                pEmpresa: despesaOperacional.empresa, pFilial: despesaOperacional.filialdocumento, pUnidade: despesaOperacional.unidadedocumento
                                                , pNumeroSequencia: despesaOperacional.id);
                            }
                            else
                            {
                                string vMsg = item.mensagem;
                                plog.GravarLog(enuTipoLog.Debug, $"{ToString()}.ProcessarDespesaOperacional",
                                                pMensagem: vMsg, pTipoDocumento: 172
                                                , pGrupo: despesaOperacional.grupo,
                                                pEmpresa: despesaOperacional.empresa,
                                                pFilial: despesaOperacional.filialdocumento,
                                                pUnidade: despesaOperacional.unidadedocumento,
                                                pNumeroSequencia: despesaOperacional.id);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logged with the expense's keys and id; the loop then continues with
                            // the next expense.
                            plog.GravarLog(enuTipoLog.Error, $"{ToString()}.ProcessarDespesaOperacional",
                                            pTipoDocumento: 172, pGrupo: despesaOperacional.grupo,
                                                pEmpresa: despesaOperacional.empresa, pFilial: despesaOperacional.filialdocumento, pUnidade: despesaOperacional.unidadedocumento , 
                                                pNumeroSequencia: despesaOperacional.id
                                                , ex: ex,
                                                pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only for failures outside the per-row try, such as creating or disposing
                // the function object; logged with the group's keys.
                plog.GravarLog(enuTipoLog.Error, $"{ToString()}.ProcessarDespesaOperacional",
                                                pGrupo: pGrupo,
                                                pEmpresa: pEmpresa
                                                , ex: ex,
                                                pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }
    }
}
