/*
 * Runs the background loops of the Ava_E service and the procedures that the loops and the rest of
 * the class call. Each loop opens a new Transacao and LogIncluir per pass and reads pending rows.
 * It either processes them in its own thread or starts one thread per grupo/empresa/filial key. A
 * ControleEmissao list keeps a second thread from starting for a key already listed. After each
 * pass the loop sleeps for its configured interval and ends when bNonStop turns false or its
 * enabling parameter is off. Web service calls go to SolriRa and PEF endpoints built from
 * cUrlWebService. Results are written back to the rows and to the log.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using Repositorio.Util;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    /// <summary>
    ///     Parâmetros do serviço Ava_E e os procedimentos que os demais arquivos da classe chamam e nenhum declara.
    /// </summary>
    public partial class ProcessamentoDocumentoEletronico
    {
        /// <summary>
        /// Parameter set read on every pass for flags, intervals, day limits and type filters.
        /// </summary>
        public Maintenance.Ava_E ParametroSistema;
        /// <summary>
        /// Base address of the EDIWS endpoints; each service path is appended directly, so this
        /// value must end with a slash for the combined address to be valid.
        /// </summary>
        private string cUrlWebService;
        private DateTime dtHoraCarregamentoParametro;

        #region Averbacao

        /// <summary>
        /// Averbação loop: each pass starts one thread per pending key that has none listed, then
        /// sleeps for TempoPadraoAverbacao.
        /// </summary>
        private void ExecutarProcedimentoAverbacao()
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

                        // Runs at the start of every pass, before the pending rows are grouped and
                        // checked against ControleExecucaoThreadAverbacao.
                        RemoveThreadListaAverbacao(plog);

                        //Tipos de documento cuja averbação está habilitada: CT-e, NFS, MDF-e e coleta.
                        List<int> lstTipoDocumento = new List<int>();
                        // With every flag off the list stays empty and the Contains filter matches
                        // no row, so such a pass reads nothing before the loop breaks below.
                        if (ParametroSistema.processarAverbacaoCTe) lstTipoDocumento.Add((int)enuTipoDocumento.Cte);
                        if (ParametroSistema.processarAverbacaoNFS) lstTipoDocumento.Add(10);
                        if (ParametroSistema.processarAverbacaoMDFe) lstTipoDocumento.Add((int)enuTipoDocumento.MDFe);
                        if (ParametroSistema.processarAverbacaoColeta) lstTipoDocumento.Add(27);

                        using (averbacaoseguroRepositorio averbacaoRepositorio = new averbacaoseguroRepositorio(transacao.getContext()))
                        {
                            // Pending states are 1 and 3, and rows with three or more attempts are
                            // left out; ascending sequencia fixes the order of each group's rows
                            // handed to its thread.
                            var lstAverbacao = averbacaoRepositorio.Get(x => (x.situacao == 1 || x.situacao == 3) && x.qtdtentativatransmissao < 3
                                                                             && x.tipodocumento.HasValue && lstTipoDocumento.Contains(x.tipodocumento.Value))
                                                                   .OrderBy(x => x.sequencia).ToList();

                            // One thread per grupo/empresa/filialaverbacao; group 1, company 2,
                            // branch 3 gives the key "1.2.3"; a key already in the control list is
                            // skipped, and its rows wait for a later pass.
                            foreach (var item in lstAverbacao.GroupBy(x => new { x.grupo, x.empresa, x.filialaverbacao }))
                            {
                                cGefu = string.Format("{0}.{1}.{2}", item.Key.grupo, item.Key.empresa, item.Key.filialaverbacao);
                                if (ControleExecucaoThreadAverbacao.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                {
                                    ControleEmissao controle = new ControleEmissao { processo = "AVERBACAO", controle = cGefu, dtexecucao = DateTime.Now };
                                    // The lambda captures item, which a C# foreach declares anew
                                    // for each iteration, so each thread gets its own group;
                                    // item.ToList() is evaluated when the thread runs.
                                    controle.thrd = new Thread(() => ThreadAverbacao(item.Key.grupo, item.Key.empresa, item.Key.filialaverbacao, new List<string>(), item.ToList()));
                                    controle.thrd.Start();
                                    // The entry is added after Start, so the thread is already
                                    // running when it becomes visible in the list.
                                    ControleExecucaoThreadAverbacao.Add(controle);
                                    plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadAverbacao", controle.processo, controle.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                                }
                            }
                        }
                    }

                    // The flags are read after the pass, so the first pass runs even with all four
                    // off; in that case the loop then ends without sleeping.
                    if (!(ParametroSistema.processarAverbacaoCTe || ParametroSistema.processarAverbacaoNFS || ParametroSistema.processarAverbacaoMDFe || ParametroSistema.processarAverbacaoColeta))
                        break;

                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoAverbacao));
                }

                // On stop, the list routine is called once more without a log, because the
                // transaction that owned the last log has already been disposed.
                if (!bNonStop)
                    RemoveThreadListaAverbacao(null);
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        #endregion

        #region Vale Pedagio

        /// <summary>
        /// Vale-pedágio loop: pending rows (situação 1) are grouped by grupo/empresa/filial with
        /// the same key format as averbação, one thread per free key.
        /// </summary>
        private void ExecutarProcedimentoValePedagio()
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

                        RemoveThreadListaValePedagio(plog);

                        using (gerardocumentoautomatico_valepedagioRepositorio repositorio = new gerardocumentoautomatico_valepedagioRepositorio(transacao.getContext()))
                        {
                            var lstValePedagio = repositorio.Get(x => x.situacao == 1).OrderBy(x => x.sequencia).ToList();

                            foreach (var item in lstValePedagio.GroupBy(x => new { x.grupo, x.empresa, x.filial }))
                            {
                                cGefu = string.Format("{0}.{1}.{2}", item.Key.grupo, item.Key.empresa, item.Key.filial);
                                if (ControleExecucaoThreadValePedagio.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                {
                                    ControleEmissao controle = new ControleEmissao { processo = "VALEPEDAGIO", controle = cGefu, dtexecucao = DateTime.Now };
                                    // Each thread receives only its own group's rows, in ascending
                                    // sequencia.
                                    controle.thrd = new Thread(() => ThreadValePedagio(item.Key.grupo, item.Key.empresa, item.Key.filial, item.ToList()));
                                    controle.thrd.Start();
                                    ControleExecucaoThreadValePedagio.Add(controle);
                                    plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadValePedagio", controle.processo, controle.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                                }
                            }
                        }
                    }

                    // Like the other loops, the flag is read after a pass, so one pass runs before
                    // a disabled flag ends the loop.
                    if (!ParametroSistema.processarValePedagio)
                        break;

                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento, ParametroSistema.TipoIntervaloProcessamento));
                }

                if (!bNonStop)
                    RemoveThreadListaValePedagio(null);
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        private void ThreadValePedagio(int pGrupo, int pEmpresa, int pFilial, List<gerardocumentoautomatico_valepedagio> pValePedagio)
        {
            try
            {
                // Each thread opens its own transaction and log instead of using the launcher's,
                // which is disposed as soon as that pass ends.
                using (Transacao transacao = new Transacao())
                {
                    LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                    transacao.SetProcedureLog(plog.GravaLog);

                    ProcessarValePedagio(pGrupo, pEmpresa, pFilial, pValePedagio, transacao, plog);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        #endregion

        #region Gerenciamento de Risco

        /// <summary>
        /// Unlike the loops above, risk management runs in this thread itself, with no per-key
        /// thread list.
        /// </summary>
        private void ExecutarProcedimentoGerenciamentoRisco()
        {
            try
            {
                while (bNonStop)
                {
                    using (Transacao transacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                        transacao.SetProcedureLog(plog.GravaLog);

                        ProcessarGerenciamentoRisco(transacao, plog);
                    }

                    if (!ParametroSistema.processarGerenciamentoRisco)
                        break;

                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento, ParametroSistema.TipoIntervaloProcessamento));
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        ///     Envia à gerenciadora de risco (EDIWS SolriRa) as solicitações pendentes dos tipos de inclusão parametrizados e consulta a sua situação;
        ///     a que continua pendente depois do envio conta uma tentativa.
        /// </summary>
        private void ProcessarGerenciamentoRisco(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (global::Services.WS.SolriRa.SolriRa ws = new global::Services.WS.SolriRa.SolriRa())
                using (gerenciamentoriscoRepositorio repositorio = new gerenciamentoriscoRepositorio(pTransacao.getContext()))
                {
                    // The timeout is in milliseconds: 600000 allows each call up to 10 minutes.
                    ws.Url = cUrlWebService + "DrateVio/EDIWS/SolriRa.asmx";
                    ws.Timeout = 600000;

                    DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);
                    // Selects pending rows (situação 1) with fewer than 3 attempts that were
                    // included within DiaAnteriorProcessarDocumento days; with 5, only the last 5
                    // days. When the specific-type flag is on, rows with null tipoinclusao or a
                    // type not in TipoInclusaoGR are excluded; when it is off, every type passes.
                    foreach (gerenciamentorisco gr in repositorio.Get(x => x.situacao == 1 && x.qtdtentativatransmissao < 3 && x.dtinc >= dtInclusaoFiltro
                                                                           && (!ParametroSistema.processarSomenteTipoInclusaoEspecifica || (x.tipoinclusao.HasValue && ParametroSistema.TipoInclusaoGR.Contains(x.tipoinclusao.Value))))
                                                                 .OrderBy(x => x.sequencia).ToList())
                    {
                        string cMensagem;
                        try
                        {
                            // Both calls take the sequence; the outcome is judged not from their
                            // return values but from the row reloaded below.
                            var retornoEnvio = ws.EnviarGerenciamentoRisco(gr.sequencia);
                            var retornoStatus = ws.ConsultarStatusGerenciamentoRisco(gr.sequencia);
                            cMensagem = string.Format("Retorno do EDIWS métodos \"SolriRa.EnviarGerenciamentoRisco\" e \"ConsultarStatusGerenciamentoRisco\" paramêtros({0}): {1}{2}{1}{3}",
                                                      gr.sequencia, Environment.NewLine, retornoEnvio.Mensagem, retornoStatus.Mensagem);
                        }
                        catch (Exception ex)
                        {
                            // A failed call does not stop the loop; the row is still reloaded and
                            // counted like any other that stayed pending.
                            cMensagem = string.Format("Url WebService: {0}, {1}", ws.Url, ex.Message);
                        }

                        // Reloaded to see the situação the web service left; any value other than
                        // 1 counts as sent. A row no longer found is logged as a warning but not
                        // updated.
                        gerenciamentorisco grAtualizado = repositorio.Find(gr.sequencia);
                        bool bEnviado = grAtualizado != null && grAtualizado.situacao != 1;
                        plog.GravarLog(bEnviado ? enuTipoLog.Debug : enuTipoLog.Warning, ToString() + ".ProcessarGerenciamentoRisco", cMensagem, null, 159, gr.grupodocumentoorigem, gr.empresadocumentoorigem,
                                       gr.filialdocumentoorigem, gr.unidadedocumentoorigem, null, null, gr.sequencia, null, null);

                        if (!bEnviado && grAtualizado != null)
                        {
                            // Each pass that leaves the row pending adds one attempt; at 3 the row
                            // no longer matches the filter above, so a row starting at 0 is tried
                            // at most three times.
                            grAtualizado.qtdtentativatransmissao = grAtualizado.qtdtentativatransmissao + 1;
                            repositorio.Atualizar(grAtualizado, "qtdtentativatransmissao");
                            repositorio.SaveAll();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure outside the per-row handling, such as in the query, ends this pass
                // only; the loop tries again after the next sleep.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarGerenciamentoRisco", ex, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        #endregion

        #region Dados Auxiliares Gerenciadora de Risco

        /// <summary>
        /// Loop that starts one auxiliary-data thread per grupo/empresa with active risk managers,
        /// then sleeps for TempoPadraoDadosAuxiliares.
        /// </summary>
        private void ExecutarProcedimentoDadosAuxiliares()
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

                        RemoveThreadListaDadosAuxiliares(plog);

                        using (gerenciadorariscoRepositorio repositorio = new gerenciadorariscoRepositorio(transacao.getContext()))
                        {
                            // Active managers (ativoinativo 1) in ascending codigo, grouped as
                            // "grupo.empresa"; group 1, company 2 gives the key "1.2".
                            foreach (var item in repositorio.Get(x => x.ativoinativo == 1).OrderBy(x => x.codigo).ToList().GroupBy(x => new { x.grupo, x.empresa }))
                            {
                                cGefu = string.Format("{0}.{1}", item.Key.grupo, item.Key.empresa);
                                if (ControleExecucaoThreadDadosAuxiliares.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                {
                                    ControleEmissao controle = new ControleEmissao { processo = "DadosAuxiliares", controle = cGefu, dtexecucao = DateTime.Now };
                                    // The thread receives only the manager codes of its group.
                                    controle.thrd = new Thread(() => ThreadDadosAuxiliares(item.Key.grupo, item.Key.empresa, item.Select(x => x.codigo).ToList()));
                                    controle.thrd.Start();
                                    ControleExecucaoThreadDadosAuxiliares.Add(controle);
                                    plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadDadosAuxiliares", controle.processo, controle.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                                }
                            }
                        }
                    }

                    if (!ParametroSistema.processarDadosAuxiliaresGerenciadoraRisco)
                        break;

                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoDadosAuxiliares));
                }

                // Called without a log for the same reason as in the averbação loop: the
                // transaction of the last pass is already disposed.
                if (!bNonStop)
                    RemoveThreadListaDadosAuxiliares(null);
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        ///     Importa/atualiza, para cada gerenciadora de risco da empresa, os dados auxiliares da integração (tabelas da gerenciadora) pelo EDIWS SolriRa.
        /// </summary>
        private void ThreadDadosAuxiliares(int pGrupo, int pEmpresa, List<int> pGerenciadoraRisco)
        {
            try
            {
                // The client and the transaction live for the whole thread, so every import of
                // every manager shares them.
                using (Transacao transacao = new Transacao())
                using (global::Services.WS.SolriRa.SolriRa ws = new global::Services.WS.SolriRa.SolriRa())
                {
                    LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                    transacao.SetProcedureLog(plog.GravaLog);
                    ws.Url = cUrlWebService + "DrateVio/EDIWS/SolriRa.asmx";
                    ws.Timeout = 600000;

                    // Maps each SolriRa import method, taken as a delegate with (grupo, empresa,
                    // gerenciadora), to its name, so one loop can call them all and log each by
                    // name.
                    var importacoes = new Dictionary<string, Func<int, int, int, global::Services.WS.SolriRa.RetornoWSDrateVio>>
                    {
                        ["ImportarPaises"] = ws.ImportarPaises, ["ImportarModelos"] = ws.ImportarModelos, ["ImportarTiposVeiculos"] = ws.ImportarTiposVeiculos,
                        ["ImportarCores"] = ws.ImportarCores, ["ImportarTipoCarroceria"] = ws.ImportarTipoCarroceria, ["ImportarCidades"] = ws.ImportarCidades,
                        ["ImportarEmpresasRastreamento"] = ws.ImportarEmpresasRastreamento, ["ImportarEmpresasRastreamentoModelo"] = ws.ImportarEmpresasRastreamentoModelo,
                        ["ImportarUF"] = ws.ImportarUF, ["ImportarRotas"] = ws.ImportarRotas, ["ImportarProdutos"] = ws.ImportarProdutos,
                        ["ImportarOrgaoEmissorRG"] = ws.ImportarOrgaoEmissorRG, ["ImportarMarcas"] = ws.ImportarMarcas, ["ImportarEstadoCivil"] = ws.ImportarEstadoCivil,
                        ["ImportarTipoSituacaoResidencia"] = ws.ImportarTipoSituacaoResidencia, ["ImportarTipoRelacionamento"] = ws.ImportarTipoRelacionamento,
                        ["ImportarFiliais"] = ws.ImportarFiliais, ["ImportarPerfilSeguranca"] = ws.ImportarPerfilSeguranca, ["ImportarTipoOperacao"] = ws.ImportarTipoOperacao,
                        ["ImportarApolice"] = ws.ImportarApolice, ["ImportarTipoEndereco"] = ws.ImportarTipoEndereco
                    };

                    // Every import runs for every manager of the group: three managers and the 21
                    // imports listed give 63 calls.
                    foreach (int gerenciadora in pGerenciadoraRisco)
                    {
                        foreach (var importacao in importacoes)
                        {
                            // Each call has its own try, so a failing import is logged with its
                            // name and manager and the others still run.
                            try
                            {
                                var retorno = importacao.Value(pGrupo, pEmpresa, gerenciadora);
                                plog.GravarLog(enuTipoLog.Debug, ToString() + ".ThreadDadosAuxiliares", string.Format("Retorno do EDIWS método \"SolriRa.{0}\" paramêtros({1},{2},{3}): {4}",
                                               importacao.Key, pGrupo, pEmpresa, gerenciadora, retorno.Mensagem), null, null, pGrupo, pEmpresa);
                            }
                            catch (Exception ex)
                            {
                                plog.GravarLog(enuTipoLog.Error, ToString() + ".ThreadDadosAuxiliares", string.Format("Url WebService: {0}, método: {1}, gerenciadora: {2}.", ws.Url, importacao.Key, gerenciadora),
                                               null, null, pGrupo, pEmpresa, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        #endregion

        #region Integracao Fusion

        /// <summary>
        ///     Turno da integração da roteirização com a empresa FUSION: o serviço só mantém o turno (parâmetros processarIntegracaoFUSION e
        ///     TempoPadraoIntegracaoFusion); o código da integração não faz parte deste projeto.
        /// </summary>
        private void ExecutarProcedimentoIntegracaoFusion()
        {
            try
            {
                while (bNonStop)
                {
                    // The flag is checked before the sleep, so turning it off ends the thread
                    // without waiting another interval.
                    if (!ParametroSistema.processarIntegracaoFUSION)
                        break;

                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoIntegracaoFusion));
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        #endregion

        #region Encerramento MDF-e

        /// <summary>
        ///     Encerra os MDF-e encaminhados para encerramento automático (encerrarautomaticamente = 1): registra o evento de encerramento num lote
        ///     de eventos (tipodocumento 143), transmite-o como os demais eventos e grava o resultado no MDF-e (2 encerrado, 3 erro).
        /// </summary>
        private void ProcessarEncerrarMDFe(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (manifestoeletronicoRepositorio mdfeRepositorio = new manifestoeletronicoRepositorio(pTransacao.getContext()))
                using (empresa_configuracaoRepositorio configuracaoRepositorio = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                using (documentoeletronicoloteRepositorio loteRepositorio = new documentoeletronicoloteRepositorio(pTransacao.getContext()))
                using (documentoeletronicoeventoregistradoRepositorio eventoRepositorio = new documentoeletronicoeventoregistradoRepositorio(pTransacao.getContext()))
                {
                    // Only rows with encerrarautomaticamente 1, type 142 and no cancellation date,
                    // oldest dtinc first; rows set to 2 or 3 below no longer match on later
                    // passes.
                    foreach (manifestoeletronico mdfe in mdfeRepositorio.Get(x => x.encerrarautomaticamente == 1 && x.tipodocumento == 142 && x.dtcancelamento == null)
                                                                        .OrderBy<manifestoeletronico, DateTime?>(x => x.dtinc).ToList())
                    {
                        empresa_configuracao configuracao = configuracaoRepositorio.Find(mdfe.grupo, mdfe.empresa);
                        // Without a company configuration the MDF-e is skipped and left at 1, so
                        // it is tried again on every pass until a configuration exists.
                        if (configuracao == null)
                        {
                            plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarEncerrarMDFe", string.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", mdfe.grupo, mdfe.empresa),
                                           null, 142, mdfe.grupo, mdfe.empresa);
                            continue;
                        }

                        // The lot number comes from a sequence per grupo, empresa and type 143;
                        // the event reuses it, which is why the lot is saved before the event.
                        documentoeletronicolote lote = new documentoeletronicolote
                        {
                            grupo = mdfe.grupo, empresa = mdfe.empresa, uf = mdfe.ufemissor, tipodocumento = 143,
                            numerolote = loteRepositorio.Sequence("documentoeletronicolote", "public", mdfe.grupo, mdfe.empresa, 143),
                            filial = mdfe.filial, unidade = mdfe.unidade, situacao = (int)enuStatusLote.Gerado, dtinc = DateTime.Now, usuario = mdfe.usuario
                        };
                        documentoeletronicoeventoregistrado evento = new documentoeletronicoeventoregistrado
                        {
                            sequencia = eventoRepositorio.Sequence("documentoeletronicoeventoregistrado", "public"), numerolote = lote.numerolote,
                            grupodocumento = mdfe.grupo, empresadocumento = mdfe.empresa, ufemissordocumento = mdfe.ufemissor, filialdocumento = mdfe.filial,
                            unidadedocumento = mdfe.unidade, numerosequenciadocumento = mdfe.numero, tipodocumento = 142,
                            evento = (int)documentoeletronicoeventoregistrado.enuevento.EventoMDfe_EncerramentoSEFAZ, tipoevento = (int)enutipoevento.EventoDocumentoEletronico,
                            tipoinclusao = mdfe.tipoinclusao, situacaoevento = 1, dtinc = DateTime.Now
                        };
                        loteRepositorio.Adicionar(lote);
                        loteRepositorio.SaveAll();
                        eventoRepositorio.Adicionar(evento);
                        eventoRepositorio.SaveAll();

                        // The event goes through the same transmission routine as other
                        // electronic-document events; only its erro flag and mensagem are used
                        // here.
                        RetornoProcedimento retorno = processarEventoDocumentoEletronico(evento, configuracao, pTransacao, plog);

                        // dtencerramento is set only on success, but both columns are written, so
                        // on error the stored date gets whatever value the entity already held.
                        mdfe.encerrarautomaticamente = retorno.erro ? 3 : 2;
                        if (!retorno.erro)
                            mdfe.dtencerramento = DateTime.Now;
                        mdfeRepositorio.Atualizar(mdfe, "encerrarautomaticamente", "dtencerramento");
                        mdfeRepositorio.SaveAll();

                        string cMensagem = string.Format("Encerramento do manifesto eletrônico {0} chave de acesso {1}: {2}", mdfe.numero, mdfe.chaveacessomdfe, retorno.mensagem);
                        plog.GravarLog(retorno.erro ? enuTipoLog.Warning : enuTipoLog.Debug, ToString() + ".ProcessarEncerrarMDFe", cMensagem, null, 142, mdfe.grupo, mdfe.empresa,
                                       mdfe.filial, mdfe.unidade, mdfe.diferenciadornumero, mdfe.serie, mdfe.numero, null, null);
                        // Errors also go to the automatic-document log under the routine for
                        // closing open MDF-e, with user 1 when the MDF-e has none.
                        if (retorno.erro)
                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.EncerraMDFeAnteriorEmAberto, ToString() + ".ProcessarEncerrarMDFe", cMensagem,
                                                              mdfe.usuario ?? 1, 142, mdfe.grupo, mdfe.empresa, mdfe.filial, mdfe.unidade, mdfe.diferenciadornumero, mdfe.serie, mdfe.numero);
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarEncerrarMDFe", ex, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        #endregion

        #region PEF

        /// <summary>
        ///     Encerra o contrato de frete de cada PEF pelo EDIWS PEF; no sucesso grava a data de encerramento, na falha conta uma tentativa.
        /// </summary>
        private void ProcessarEncerrarPEF(int pGrupo, int pEmpresa, int pFilial, List<pagamentoeletronicofrete> pPEF, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (WS.PEF.PEF wsPEF = new WS.PEF.PEF())
                using (pagamentoeletronicofreteRepositorio repositorio = new pagamentoeletronicofreteRepositorio(pTransacao.getContext()))
                {
                    // Same base address and 10-minute timeout as the SolriRa calls, against the
                    // PEF endpoint.
                    wsPEF.Url = cUrlWebService + "DrateVio/EDIWS/PEF.asmx";
                    wsPEF.Timeout = 600000;

                    foreach (pagamentoeletronicofrete pef in pPEF)
                    {
                        // Starts as a failure so that an exception in the call is treated as a
                        // failed attempt.
                        bool bErro = true;
                        string cMensagem;
                        try
                        {
                            WS.PEF.RetornoWSDrateVio retorno = wsPEF.EncerrarContratoFrete(pef.grupo, pef.empresa, pef.sequencia);
                            // SituacaoEnvio.Item2 is treated as failure; its message is rewritten
                            // by fnc_pef_mensagemauxiliar from the administrator (0 when none),
                            // the administrator's message code and the full message.
                            if (retorno.SituacaoEnvio == WS.PEF.SituacaoEnvio.Item2)
                            {
                                cMensagem = new fnc_pef_mensagemauxiliarFuncao(pTransacao.getContext()).Executar(pef.administradorapef ?? 0, retorno.CodigoMensagemAdministradora.ToString(), retorno.MensagemCompleta);
                            }
                            else
                            {
                                bErro = false;
                                cMensagem = retorno.MensagemCompleta;
                                // On success the contract is reloaded by grupo, empresa and
                                // sequencia, and only dtencerramento is written.
                                pagamentoeletronicofrete pefEncerrado = repositorio.Find(pef.grupo, pef.empresa, pef.sequencia);
                                pefEncerrado.dtencerramento = DateTime.Now;
                                repositorio.Atualizar(pefEncerrado, "dtencerramento");
                                repositorio.SaveAll();
                            }
                            cMensagem = string.Format("Retorno do EDIWS método \"PEF.EncerrarContratoFrete\" paramêtros({0},{1},{2}): ", pef.grupo, pef.empresa, pef.sequencia) + Environment.NewLine + cMensagem;
                            plog.GravarLog(bErro ? enuTipoLog.Warning : enuTipoLog.Debug, ToString() + ".ProcessarEncerrarPEF", cMensagem, null, 133, pef.grupo, pef.empresa, pef.filial, pef.unidade, null, null, pef.sequencia, null, null);
                        }
                        catch (Exception ex)
                        {
                            plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarEncerrarPEF.ConsumirWebService", string.Format("Url WebService: {0},", wsPEF.Url), null, 133, pef.grupo, pef.empresa,
                                           pef.filial, pef.unidade, null, null, pef.sequencia, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                        }

                        // Runs after every PEF, whatever the outcome, with the error flag passed
                        // along.
                        RegistraQtdDeTentativas(bErro, pTransacao, plog, pef);
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarEncerrarPEF", null, null, 133, pGrupo, pEmpresa, pFilial, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        ///     Compõe a conta a pagar do PEF transmitido (função fnc_contaapagar_pef_compor).
        /// </summary>
        private void Contaapagar_PEF_Compor(int pGrupo, int pEmpresa, long pSequencia, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (fnc_contaapagar_pef_comporFuncao funcao = new fnc_contaapagar_pef_comporFuncao(pTransacao.getContext()))
                {
                    // The function may return several messages; each is logged, as a warning when
                    // marked as an error.
                    foreach (var retorno in funcao.Executar(pGrupo, pEmpresa, pSequencia))
                    {
                        plog.GravarLog(retorno.erro ? enuTipoLog.Warning : enuTipoLog.Debug, ToString() + ".Contaapagar_PEF_Compor", retorno.mensagem, null, 133, pGrupo, pEmpresa,
                                       null, null, null, null, pSequencia, null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".Contaapagar_PEF_Compor", null, null, 133, pGrupo, pEmpresa, null, null, null, null, pSequencia, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        #endregion

        #region Fila de Cancelamento

        /// <summary>
        ///     Cancela o documento do item da fila conforme o seu tipo (NFS-e, PEF, gerenciamento de risco ou documento eletrônico) e grava o resultado
        ///     no item (situacao 2 cancelado, 3 erro).
        /// </summary>
        private void CancelarDocumento(empresa_configuracao pEmpresa_configuracao, filacancelamento pFila, Transacao pTransacao, LogIncluir plog)
        {
            RetornoProcedimento retorno;
            try
            {
                // Without a configuration no cancellation is attempted; the item still ends with
                // situação 3 and this message.
                if (pEmpresa_configuracao == null)
                {
                    retorno = new RetornoProcedimento { erro = true, mensagem = string.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", pFila.grupo, pFila.empresa) };
                }
                else if (pFila.tipodocumento == 10)
                {
                    // Type 10 goes to the NFS-e cancellation, with numero passed as an int.
                    retorno = processarCancelamentoNFSe(pEmpresa_configuracao, pFila.grupo, pFila.empresa, pFila.filial, pFila.unidade, pFila.diferenciadornumero, pFila.serie, (int)pFila.numero,
                                                        pFila.usuario, pFila.justificativa, pTransacao, plog);
                }
                else if (pFila.tipodocumento == 133)
                {
                    // For type 133, numero is the PEF sequence; the contract is read only for its
                    // administrator, and 0 is passed when the contract is missing or has none.
                    pagamentoeletronicofrete pef;
                    using (pagamentoeletronicofreteRepositorio repositorio = new pagamentoeletronicofreteRepositorio(pTransacao.getContext()))
                        pef = repositorio.Find(pFila.grupo, pFila.empresa, pFila.numero);

                    retorno = processarCancelamentoPEF(pEmpresa_configuracao, pFila.grupo, pFila.empresa, pFila.numero, pef?.administradorapef ?? 0, pFila.justificativa, pTransacao, plog);
                }
                else if (pFila.tipodocumento == 159)
                {
                    // Type 159 passes numero as the risk-management sequence.
                    retorno = processarCancelamentoGerenciamentoRisco(pEmpresa_configuracao, pFila.numero, pFila.justificativa, pTransacao, plog);
                }
                else
                {
                    // Every other type goes to the generic electronic-document cancellation, which
                    // also takes the issuer's CNPJ/CPF code.
                    retorno = processarCancelamentoDocumentoEletronico(pEmpresa_configuracao, pFila.tipodocumento, pFila.grupo, pFila.empresa, pFila.filial, pFila.unidade, pFila.cnpjcpfcodigoemissor,
                                                                       pFila.diferenciadornumero, pFila.serie, (int)pFila.numero, pFila.usuario, pFila.justificativa, pTransacao, plog);
                }
            }
            catch (Exception ex)
            {
                // An exception becomes an error result carrying its message, so the item is still
                // updated below.
                retorno = new RetornoProcedimento { erro = true, mensagem = ex.Message };
                plog.GravarLog(enuTipoLog.Error, ToString() + ".CancelarDocumento", null, null, pFila.tipodocumento, pFila.grupo, pFila.empresa, pFila.filial, pFila.unidade,
                               pFila.diferenciadornumero, pFila.serie, pFila.numero, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }

            // Runs outside the try: the item receives situação 2 or 3, the message and dtalt after
            // every attempt, and a failure here propagates to the caller.
            using (filacancelamentoRepositorio repositorio = new filacancelamentoRepositorio(pTransacao.getContext()))
            {
                pFila.situacao = retorno.erro ? 3 : 2;
                pFila.mensagem = retorno.mensagem;
                pFila.dtalt = DateTime.Now;
                repositorio.Atualizar(pFila, "situacao", "mensagem", "dtalt");
                repositorio.SaveAll();
            }
        }

        #endregion
    }
}
