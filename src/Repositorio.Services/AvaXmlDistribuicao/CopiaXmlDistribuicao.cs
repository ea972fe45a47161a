/*
 * Runs several polling worker threads that move electronic documents (CTe, NFSe, NFSAnt, MDFe and
 * others) out of database queues: XML copies go to a folder and to FTP in zipped batches, PDF
 * copies go to a folder, SAC download requests are filled with XML and PDF content, and
 * storage-sync items are pushed to a web service. ExecutarProcedimento loads or refreshes the
 * shared ParametroSistema settings, records the last run, drops finished threads from
 * ControleExecucaoThread and starts each enabled worker that is not already registered there. Each
 * worker opens a fresh Transacao and LogIncluir per pass, sleeps the configured minutes and exits
 * once its enabling flag reads false. Queue rows move between pending, error, forced and success
 * states through MarcarItemFilaGerado and direct repository updates, while the SAC worker starts
 * further threads tracked in ControleExecucaoThreadSAC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Xml;

using System.Globalization;
using System.IO;
using System.Data;

using System.Net;

using Repositorio.Services.Maintenance;
using Repositorio.Services.WS.NFSe;
using Repositorio.Util;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using avalib = DrateVio.Helpers;

namespace Repositorio.Services.AvaXmlDistribuicao
{

    #region CopiaXmlDistribuicao
    /// <summary>
    /// Holds the worker loops, the queue processors and the two thread registries. One instance is
    /// shared by all threads it starts, so ParametroSistema, the registries and bNonStop are read
    /// by several threads at once.
    /// </summary>
    public class CopiaXmlDistribuicao
    {
        #region Variaveis
        /// <summary>
        /// Event log name passed to every LogIncluir and to EventoWindows.GravarEvento, so all
        /// entries from this class land in the same Windows event log.
        /// </summary>
        private static string EventoWindowsLog = "Ava_XMLDistribuicaoService";
        /// <summary>
        /// Event source paired with EventoWindowsLog in every log and event write made by this
        /// class.
        /// </summary>
        private static string EventoWindowsFonte = "ServicoCopiaXMLDistribuicao"; 

        /// <summary>
        /// Time of the last parameter load. ExecutarProcedimento compares it with
        /// TempoPadraoParametrosRecarregar to decide when to call CarregarParametros again.
        /// </summary>
        private DateTime dtHoraCarregamentoParametro;
        /// <summary>
        /// Settings object created on the first ExecutarProcedimento call and reloaded there later.
        /// The worker threads read its flags, paths and intervals on every pass, so after creation
        /// they all share this one reference.
        /// </summary>
        public Ava_XMLDISTRIBUICAOService ParametroSistema;
        #endregion

        #region ThreadArmazenamentoSincronizacao()
        /// <summary>
        /// Worker for the storage-sync queue. It repeats a full pass, then sleeps
        /// TempoPadraoSincronizacaoArmazenamento minutes, for as long as
        /// processarSincronizacaoArmazenamento stays true.
        /// </summary>
        private void ThreadArmazenamentoSincronizacao()
        {
            try
            {
                while (true)
                {
                    // A new Transacao per pass means each pass gets its own context and log, both
                    // disposed before the sleep, so no tracked entities carry over into the next
                    // pass.
                    using (var conTrans = new Transacao())
                    {
                        Repositorio.Services.Maintenance.LogIncluir plog = new LogIncluir(Services.Maintenance.Enums.enuCodigoServico.Ava_XMLDISTRIBUICAOService, EventoWindowsLog, EventoWindowsFonte, conTrans.getContext());
                        // Registers the log writer on the transaction so messages raised inside
                        // the transaction go through the same LogIncluir as this pass.
                        conTrans.SetProcedureLog(plog.GravaLog);

                        this.ExecutarProcedimentoArmazenamentoSincronizacao(conTrans, plog);
                    }

                    // The flag is checked after the pass, so a pass already started still
                    // completes; turning the flag off stops the loop at the next check and the
                    // thread then ends.
                    if (ParametroSistema.processarSincronizacaoArmazenamento == false)
                    {
                        break;
                    }
                    else
                    {
                        // BuscaTempoPadrao turns the minute count into a TimeSpan; for example 5
                        // gives 00:05:00 of sleep between passes.
                        Thread.Sleep(this.BuscaTempoPadrao(ParametroSistema.TempoPadraoSincronizacaoArmazenamento));
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception that escapes a pass ends this thread. ExecutarProcedimento removes
                // the dead thread from ControleExecucaoThread on its next call and, if the flag is
                // still true, starts a new one.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }
        #endregion

        #region ExecutarProcedimentoArmazenamentoSincronizacao()
        /// <summary>
        /// Sends every pending armazenamentosincronizacao row to the DratevioIWS service, one call
        /// per row. The result of each call is only logged here; a failure on one row does not stop
        /// the others.
        /// </summary>
        public void ExecutarProcedimentoArmazenamentoSincronizacao(Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {
                String UrlWs = null;

                // The service base address comes from the first aboutjetclass row; when the table
                // is empty, UrlWs stays null and the pass is aborted below.
                using (var jetclassRepositorio = new aboutjetclassRepositorio(pTransacao.getContext()))
                {
                    var objAboutJetClass = jetclassRepositorio.GetAll().FirstOrDefault();
                    if (objAboutJetClass != null)
                    {
                        UrlWs = objAboutJetClass.urlwsimpressao;
                    }
                }
                // With no address there is nothing to call, so the pass logs a warning and returns
                // without reading the queue; the next pass tries again.
                if (string.IsNullOrEmpty(UrlWs))
                {
                    string sMensagem = "Processo Abortado! Não foi possível determinar a url do DratevioIWS";
                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, this.ToString() + ".ExecutarProcedimentoArmazenamentoSincronizacao", sMensagem);
                    return;
                }
                else
                {
                    // Ensures a trailing slash so the service code can append a relative path; a
                    // value ending in ws becomes ws/, and a value already ending in / is kept.
                    if (UrlWs.Substring(UrlWs.Length - 1, 1) != "/")
                    {
                        UrlWs = UrlWs + "/";
                    }
                }

                using (var armazenamentoSincronizacaoRepositorio = new armazenamentosincronizacaoRepositorio(pTransacao.getContext()))
                {
                    // Loads all pending rows at once with ToList, so the query is finished before
                    // any service call is made and the list does not change while it is being
                    // walked.
                    var lstItens = armazenamentoSincronizacaoRepositorio.Get(x => x.situacao == (Int32)Maintenance.Enums.enuArmazenamentoSincronizacaoSituacao.Pendente).ToList();
                    foreach (var itemFila in lstItens)
                    {
                        // Per-row try keeps one failing transmission from aborting the rest of the
                        // list; the error is logged with the row id as context.
                        try
                        {
                            var retornoWSDratevioIWS = this.TransmitirDratevioIWS(itemFila.id, UrlWs);
                            // erro is set by the service result; such rows get a warning with the
                            // returned message rather than an exception entry.
                            if (retornoWSDratevioIWS.erro)
                            {
                                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, this.ToString() + ".ExecutarProcedimentoArmazenamentoSincronizacao.TransmitirWS"
                                              , retornoWSDratevioIWS.mensagem
                                              , pContexto: "armazenamentosincronizacao " + itemFila.id);
                            }
                        }
                        catch (Exception ex)
                        {
                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoArmazenamentoSincronizacao.TransmitirWS"
                                          , pContexto: "armazenamentosincronizacao " + itemFila.id
                                          , ex: ex
                                          , pEventoWindowsLog: EventoWindowsLog
                                          , pEventoWindowsFonte: EventoWindowsFonte);
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoArmazenamentoSincronizacao"
                    , ex: ex, pGravarEvento: true
                    , pEventoWindowsLog: EventoWindowsLog
                    , pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Calls the DratevioIWS web service for one row id and blocks the calling thread until the
        /// returned task finishes, then hands back its result.
        /// </summary>
        public DratevioIWS.retornoWSDratevioIWS TransmitirDratevioIWS(Int64 pID, string pUrlWS)
        {
            DratevioIWS drateVioIWS = new DratevioIWS();
            var chamadaAssincrona = drateVioIWS.WebServiceDratevioIWS(pID, pUrlWS);
            while (!chamadaAssincrona.IsCompleted) ;
            // Result is read only after IsCompleted is true, so the call returns at once; if the
            // task faulted, reading Result rethrows, which the caller's per-row catch records.
            return chamadaAssincrona.Result;
        }
        #endregion

        #region ThreadCopiaPDF()
        /// <summary>
        /// Worker for the PDF copy queue. It repeats ExecutarProcedimentoCopiaPDF and sleeps
        /// TempoPadraoProcessamento minutes while PDF_Salvar stays true.
        /// </summary>
        public void ThreadCopiaPDF()
        {
            try
            {
                while (true)
                {
                    using (var conTrans = new Transacao())
                    {
                        Repositorio.Services.Maintenance.LogIncluir plog = new LogIncluir(Services.Maintenance.Enums.enuCodigoServico.Ava_XMLDISTRIBUICAOService, EventoWindowsLog, EventoWindowsFonte, conTrans.getContext());
                        conTrans.SetProcedureLog(plog.GravaLog);

                        this.ExecutarProcedimentoCopiaPDF(conTrans, plog);
                    }

                    // Read after each pass, so disabling PDF_Salvar in the settings lets the
                    // current pass finish and then ends the thread.
                    if (ParametroSistema.PDF_Salvar == false)
                    {
                        break;
                    }
                    else
                    {
                        Thread.Sleep(this.BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento));
                    }
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }
        #endregion

        #region ExecutarProcedimentoCopiaPDF()
        /// <summary>
        /// Processes every filaxmldistribuicao row whose situacaopdf is pending, oldest sequencia
        /// first, handing each to ProcessarCopiaPDF.
        /// </summary>
        public void ExecutarProcedimentoCopiaPDF(Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {                
                // One AvaProc instance serves the whole pass; each row's PDF is generated through
                // it in turn.
                AvaProc.AvaProc AvaProcWS = new AvaProc.AvaProc();
                using (var repositorioFilaXmlDistribuicao = new filaxmldistribuicaoRepositorio(pTransacao.getContext()))
                {
                    // Ordering by sequencia keeps files written in queue order; ToList fixes the
                    // set before any row is changed by ProcessarCopiaPDF.
                    var lstItensPDF = repositorioFilaXmlDistribuicao.Get(x => x.situacaopdf == (int)enumSituacaoFilaXmlDistribuicao.Pendente).OrderBy(x => x.sequencia).ToList();
                    foreach (var ItemFilaXml in lstItensPDF)
                    {
                        // ProcessarCopiaPDF catches its own exceptions, so one bad row does not
                        // abort the loop; only failures in the query itself reach the catch below.
                        this.ProcessarCopiaPDF(ItemFilaXml, AvaProcWS, pTransacao, plog);
                    }
                }               
            }
            catch (Exception ex)
            {
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoPDF"
                    , ex: ex, pGravarEvento: true
                    , pEventoWindowsLog: EventoWindowsLog
                    , pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Generates the PDF for one queue row through AvaProc.GerarPDF, writes it under
        /// PDF_Caminho in folders chosen by the PDF_PastaPor settings, and marks the row through
        /// MarcarItemFilaGerado. The early returns below leave situacaopdf unchanged, so such rows
        /// stay pending and are checked again on every pass.
        /// </summary>
        public void ProcessarCopiaPDF(filaxmldistribuicao pFilaXmlDistribuicao, AvaProc.AvaProc pAvaProc, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {
                // Copies the queue row's document key into the request object GerarPDF expects;
                // the same object is also used for all log entries below.
                fnc_avaproc_filaemail objSolicitacaoPDF = new fnc_avaproc_filaemail();
                objSolicitacaoPDF.tipodocumento = pFilaXmlDistribuicao.tipodocumento;
                objSolicitacaoPDF.Grupo = pFilaXmlDistribuicao.grupo;
                objSolicitacaoPDF.Empresa = pFilaXmlDistribuicao.empresa;
                objSolicitacaoPDF.Filial = pFilaXmlDistribuicao.filial;
                objSolicitacaoPDF.Unidade = pFilaXmlDistribuicao.unidade;
                objSolicitacaoPDF.DiferenciadorNumero = pFilaXmlDistribuicao.diferenciadornumero;
                objSolicitacaoPDF.Serie = pFilaXmlDistribuicao.serie;
                objSolicitacaoPDF.NumeroSequencia = pFilaXmlDistribuicao.numero;                
                objSolicitacaoPDF.ChaveAcesso = pFilaXmlDistribuicao.chaveacesso;
                // The copy path sets electronic emission to 1 for every request, unlike the SAC
                // path, which reads it from the document.
                objSolicitacaoPDF.EmissaoEletronica = 1;

                // Only types 6 (CTe) and 142 (MDFe) pass this check; any other type logs a warning
                // and returns.
                var lstTipoDoc = new List<int>();
                lstTipoDoc.Add(6);      // CTe
                lstTipoDoc.Add(142);    // MDFe
                if (lstTipoDoc.Contains(pFilaXmlDistribuicao.tipodocumento) == false)
                {
                    string sMensagemErro = string.Format("Processo Abortado! Tipo de Documento: {0} não homologado para geração de PDF."
                                                         , objSolicitacaoPDF.tipodocumento);
                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, this.ToString() + ".ProcessarCopiaPDF", sMensagemErro
                                   , pTipoDocumento: objSolicitacaoPDF.tipodocumento, pGrupo: objSolicitacaoPDF.Grupo, pEmpresa: objSolicitacaoPDF.Empresa, pFilial: objSolicitacaoPDF.Filial
                                   , pUnidade: objSolicitacaoPDF.Unidade, pDiferenciadorNumero: objSolicitacaoPDF.DiferenciadorNumero, pSerie: objSolicitacaoPDF.Serie, pNumeroSequencia: objSolicitacaoPDF.NumeroSequencia
                                   , pChaveAcesso: objSolicitacaoPDF.ChaveAcesso, pContexto: "filaxmldistribuicao " + pFilaXmlDistribuicao.sequencia);
                    return;                    
                }
                // Only emission rows get a PDF; cancellation rows log a warning and return.
                if (pFilaXmlDistribuicao.tipo != (Int32)enumtipoFilaXmlDistribuicao.Emissao)
                {
                    string sMensagem = string.Format("Processo Abortado! Tipo: {0} não homologado para geração de PDF."
                                                     , pFilaXmlDistribuicao.tipo);
                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, this.ToString() + ".ProcessarCopiaPDF", sMensagem
                                   , pTipoDocumento: objSolicitacaoPDF.tipodocumento, pGrupo: objSolicitacaoPDF.Grupo, pEmpresa: objSolicitacaoPDF.Empresa, pFilial: objSolicitacaoPDF.Filial
                                   , pUnidade: objSolicitacaoPDF.Unidade, pDiferenciadorNumero: objSolicitacaoPDF.DiferenciadorNumero, pSerie: objSolicitacaoPDF.Serie, pNumeroSequencia: objSolicitacaoPDF.NumeroSequencia
                                   , pChaveAcesso: objSolicitacaoPDF.ChaveAcesso, pContexto: "filaxmldistribuicao " + pFilaXmlDistribuicao.sequencia);
                    return;
                }

                unidade_parametro objParametrosUnidade = null;
                using (var repositorioUnidadeParametro = new unidade_parametroRepositorio(pTransacao.getContext()))
                {
                    // Filial and Unidade are read with .Value, so a row with either one null
                    // throws here and ends in the catch, which marks the row as error.
                    objParametrosUnidade = repositorioUnidadeParametro.Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial.Value, objSolicitacaoPDF.Unidade.Value, objSolicitacaoPDF.tipodocumento);
                }
                // GerarPDF needs the unit parameters, so a unit without them is logged and
                // skipped.
                if (objParametrosUnidade == null)
                {
                    string sMensagemErro = string.Format("Processo Abortado! Tipo de Documento: {0}, Grupo: {1}, Empresa: {2}, Filial: {3}, Unidade {4} não possui parametros da unidade definidos."
                                                         , objSolicitacaoPDF.tipodocumento, objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial, objSolicitacaoPDF.Unidade);
                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, this.ToString() + ".ProcessarCopiaPDF", sMensagemErro
                                   , pTipoDocumento: objSolicitacaoPDF.tipodocumento, pGrupo: objSolicitacaoPDF.Grupo, pEmpresa: objSolicitacaoPDF.Empresa, pFilial: objSolicitacaoPDF.Filial
                                   , pUnidade: objSolicitacaoPDF.Unidade, pDiferenciadorNumero: objSolicitacaoPDF.DiferenciadorNumero, pSerie: objSolicitacaoPDF.Serie, pNumeroSequencia: objSolicitacaoPDF.NumeroSequencia
                                   , pChaveAcesso: objSolicitacaoPDF.ChaveAcesso, pContexto: "filaxmldistribuicao " + pFilaXmlDistribuicao.sequencia);
                    return;
                }
                // Without a target folder or a system path the file cannot be written or
                // generated, so both are checked before the costly lookups below.
                if (string.IsNullOrEmpty(ParametroSistema.PDF_Caminho))
                {
                    string sMensagemErro = "Processo Abortado! Local para salvar o PDF não definido.";
                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, this.ToString() + ".ProcessarCopiaPDF", sMensagemErro
                                   , pTipoDocumento: objSolicitacaoPDF.tipodocumento, pGrupo: objSolicitacaoPDF.Grupo, pEmpresa: objSolicitacaoPDF.Empresa, pFilial: objSolicitacaoPDF.Filial
                                   , pUnidade: objSolicitacaoPDF.Unidade, pDiferenciadorNumero: objSolicitacaoPDF.DiferenciadorNumero, pSerie: objSolicitacaoPDF.Serie, pNumeroSequencia: objSolicitacaoPDF.NumeroSequencia
                                   , pChaveAcesso: objSolicitacaoPDF.ChaveAcesso, pContexto: "filaxmldistribuicao " + pFilaXmlDistribuicao.sequencia);
                    return;
                }
                if (string.IsNullOrEmpty(ParametroSistema.DrateVioCaminhoSistema))
                {
                    string sMensagem = "Processo Abortado! Caminho do sistema não definido.";
                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, this.ToString() + ".ProcessarCopiaPDF", sMensagem
                                   , pTipoDocumento: objSolicitacaoPDF.tipodocumento, pGrupo: objSolicitacaoPDF.Grupo, pEmpresa: objSolicitacaoPDF.Empresa, pFilial: objSolicitacaoPDF.Filial
                                   , pUnidade: objSolicitacaoPDF.Unidade, pDiferenciadorNumero: objSolicitacaoPDF.DiferenciadorNumero, pSerie: objSolicitacaoPDF.Serie, pNumeroSequencia: objSolicitacaoPDF.NumeroSequencia
                                   , pChaveAcesso: objSolicitacaoPDF.ChaveAcesso, pContexto: "filaxmldistribuicao " + pFilaXmlDistribuicao.sequencia);
                    return;
                }

                // filial_cnpj feeds the per-emitter folder level and sCNPJClientePDF the
                // per-client level in CaminhoArquivo; both start empty.
                string filial_cnpj = "";
                string sCNPJClientePDF = "";
                filial objFilial = null;
                using (var filialRepositorio = new filialRepositorio(pTransacao.getContext()))
                {
                    // The filial cnpj is read without a null check; a missing filial throws and
                    // the catch marks the row as error.
                    objFilial = filialRepositorio.Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial);
                    filial_cnpj = objFilial.cnpj;
                }                

                // For CTe the document row must exist; it supplies the client number for the
                // folder and the user code for the request.
                if (objSolicitacaoPDF.tipodocumento == 6)  // CTe
                {
                    conhecimento objConhecimento = new conhecimentoRepositorio(pTransacao.getContext()).Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial, objSolicitacaoPDF.Unidade,
                                                                                                             objSolicitacaoPDF.DiferenciadorNumero, objSolicitacaoPDF.Serie, objSolicitacaoPDF.NumeroSequencia);
                    if (objConhecimento == null)
                    {
                        string sMensagem = "Processo Abortado! Documento não localizado.";
                        plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, this.ToString() + ".ProcessarCopiaPDF", sMensagem
                                       , pTipoDocumento: objSolicitacaoPDF.tipodocumento, pGrupo: objSolicitacaoPDF.Grupo, pEmpresa: objSolicitacaoPDF.Empresa, pFilial: objSolicitacaoPDF.Filial
                                       , pUnidade: objSolicitacaoPDF.Unidade, pDiferenciadorNumero: objSolicitacaoPDF.DiferenciadorNumero, pSerie: objSolicitacaoPDF.Serie, pNumeroSequencia: objSolicitacaoPDF.NumeroSequencia
                                       , pChaveAcesso: objSolicitacaoPDF.ChaveAcesso, pContexto: "filaxmldistribuicao " + pFilaXmlDistribuicao.sequencia);
                        return;
                    }

                    // PDF_PastaPorCliente_CTe picks the client: 1 uses the sender, 2 the
                    // recipient, and any other value, 0 for example, the freight payer.
                    if (ParametroSistema.PDF_PastaPorCliente_CTe == 1)
                        sCNPJClientePDF = objConhecimento.remetente;
                    else if (ParametroSistema.PDF_PastaPorCliente_CTe == 2)
                        sCNPJClientePDF = objConhecimento.destinatario;
                    else
                        sCNPJClientePDF = objConhecimento.cnpjcpfcodigopagadorfrete;

                    objSolicitacaoPDF.CodigoUsuario = objConhecimento.codigousuario;
                }
                else if (objSolicitacaoPDF.tipodocumento == 12)   // NFSAnt
                {
                    notafiscalsaida objNFSAnt = new notafiscalsaidaRepositorio(pTransacao.getContext()).Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial, objSolicitacaoPDF.Unidade, objSolicitacaoPDF.CnpjCpfCodigoEmissor,
                                                                                                            objSolicitacaoPDF.DiferenciadorNumero, objSolicitacaoPDF.Serie, objSolicitacaoPDF.NumeroSequencia);
                    if (objNFSAnt == null)
                    {
                        string sMensagem = "Processo Abortado! Documento não localizado.";
                        plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, this.ToString() + ".ProcessarCopiaPDF", sMensagem
                                       , pTipoDocumento: objSolicitacaoPDF.tipodocumento, pGrupo: objSolicitacaoPDF.Grupo, pEmpresa: objSolicitacaoPDF.Empresa, pFilial: objSolicitacaoPDF.Filial
                                       , pUnidade: objSolicitacaoPDF.Unidade, pDiferenciadorNumero: objSolicitacaoPDF.DiferenciadorNumero, pSerie: objSolicitacaoPDF.Serie, pNumeroSequencia: objSolicitacaoPDF.NumeroSequencia
                                       , pChaveAcesso: objSolicitacaoPDF.ChaveAcesso, pContexto: "filaxmldistribuicao " + pFilaXmlDistribuicao.sequencia);
                        return;
                    }
                    sCNPJClientePDF = objNFSAnt.cnpjcpfcodigo;
                }
                else if (objSolicitacaoPDF.tipodocumento == 142 && objFilial != null)  // MDFe
                {
                    if (ParametroSistema.PDF_PastaPorEmitente == false)
                    {
                        sCNPJClientePDF = objFilial.cnpj;
                    }
                }

                string sMensagemRetornoPDF = null;
                // Generates the PDF with unit parameters, system path and report address;
                // sMensagemRetornoPDF receives the reason text, but here only the null result is
                // used to detect failure.
                logemailenviado_anexo objLogEmailEnviadoAnexo = pAvaProc.GerarPDF(objSolicitacaoPDF, 1, objParametrosUnidade, ParametroSistema.DrateVioCaminhoSistema, ParametroSistema.AvaWebRPT_Url
                                                                                 , out sMensagemRetornoPDF, pTransacao, plog, null);
                // A null attachment means generation failed; unlike validation failures, this sets
                // situacaopdf to Erro so the row leaves the pending set.
                if (objLogEmailEnviadoAnexo == null)
                {
                    string sMensagem = "Processo Abortado! Ocorreu um erro ao gerar o PDF.";
                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Warning, this.ToString() + ".ProcessarCopiaPDF", sMensagem
                                   , pTipoDocumento: objSolicitacaoPDF.tipodocumento, pGrupo: objSolicitacaoPDF.Grupo, pEmpresa: objSolicitacaoPDF.Empresa, pFilial: objSolicitacaoPDF.Filial
                                   , pUnidade: objSolicitacaoPDF.Unidade, pDiferenciadorNumero: objSolicitacaoPDF.DiferenciadorNumero, pSerie: objSolicitacaoPDF.Serie, pNumeroSequencia: objSolicitacaoPDF.NumeroSequencia
                                   , pChaveAcesso: objSolicitacaoPDF.ChaveAcesso, pContexto: "filaxmldistribuicao " + pFilaXmlDistribuicao.sequencia);

                    // The row is read again through a new repository so that only situacaopdf is
                    // written back, through Atualizar's field list.
                    using (var repositorioFilaXmlDistribuicao = new filaxmldistribuicaoRepositorio(pTransacao.getContext()))
                    {
                        var obj1 = repositorioFilaXmlDistribuicao.Find(pFilaXmlDistribuicao.sequencia);
                        obj1.situacaopdf = (Int32)enumSituacaoFilaXmlDistribuicao.Erro;
                        repositorioFilaXmlDistribuicao.Atualizar(obj1, new string[] { "situacaopdf"});
                        repositorioFilaXmlDistribuicao.SaveAll();
                    }    
                    return;
                }

                // Builds the folder from PDF_Caminho plus optional emitter, document-type and
                // client levels; see CaminhoArquivo for the order of the levels.
                string pasta = this.CaminhoArquivo(objSolicitacaoPDF.tipodocumento, filial_cnpj, sCNPJClientePDF, ParametroSistema.PDF_Caminho, ParametroSistema.PDF_PastaPorEmitente
                                         , ParametroSistema.PDF_PastaPorDocumento, ParametroSistema.PDF_PastaPorCliente);
                // The file name comes from GerarPDF's attachment, so the name format is decided by
                // AvaProc, not here.
                string filePath = Path.Combine(pasta, objLogEmailEnviadoAnexo.nomearquivo);

                if (!Directory.Exists(pasta))
                {
                    Directory.CreateDirectory(pasta);
                }

                // An existing file with the same name is deleted and written again, so a
                // reprocessed row always leaves the latest PDF; the XML directory copy does the
                // opposite and keeps the existing file.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
                File.WriteAllBytes(filePath, objLogEmailEnviadoAnexo.conteudoarquivo);

                // The PDF flag (last bool true, XML flag false) makes MarcarItemFilaGerado set
                // situacaopdf to success and may delete the row if queue cleanup is on.
                this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_Diretorio, false, null, pFilaXmlDistribuicao, false, true, pTransacao, plog);
            }
            catch (Exception ex)
            {
                // Any exception in this row is logged with the full document key taken from the
                // queue row itself, since the request object may not be complete when the
                // exception happens.
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ProcessarCopiaPDF"
                    , pTipoDocumento: pFilaXmlDistribuicao.tipodocumento, pGrupo: pFilaXmlDistribuicao.grupo, pEmpresa: pFilaXmlDistribuicao.empresa, pFilial: pFilaXmlDistribuicao.filial
                    , pUnidade: pFilaXmlDistribuicao.unidade, pDiferenciadorNumero: pFilaXmlDistribuicao.diferenciadornumero, pSerie: pFilaXmlDistribuicao.serie, pNumeroSequencia: pFilaXmlDistribuicao.numero
                    , pChaveAcesso: pFilaXmlDistribuicao.chaveacesso, pContexto: "filaxmldistribuicao " + pFilaXmlDistribuicao.sequencia
                    , ex: ex
                    , pEventoWindowsLog: EventoWindowsLog
                    , pEventoWindowsFonte: EventoWindowsFonte);

                // Builds one text from message, inner exception and stack trace, using empty text
                // for null parts, so the stored mensagemretorno is never null on error.
                string sMensagemException = ex.Message == null ? "" : ex.Message;
                string sInnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string sStackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                string erroMensagem = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", sMensagemException, sInnerException, sStackTrace);
                // Marks the row's PDF state as error through the PDF branch of
                // MarcarItemFilaGerado, so it is not picked up as pending again.
                this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_Diretorio, true, erroMensagem, pFilaXmlDistribuicao, false, true, pTransacao, plog);
            }            
            return;
        }
        #endregion

        #region ExecutarProcedimentoSAC()
        /// <summary>
        /// SAC worker loop. Each pass prunes finished SAC threads, deletes expired download
        /// requests, then starts at most one XML thread and up to QuantidadeLimiteThreadPDF PDF
        /// threads, one per request id. It runs while bNonStop is true and processarSACFilaDownload
        /// stays on, and when bNonStop is set to false it waits for its threads before ending.
        /// </summary>
        public void ExecutarProcedimentoSAC()
        {
            // Holds the key of the thread being checked: "XML" for the single XML worker, or the
            // request id as text for PDF workers.
            string cGefu = "";

            try
            {
                // bNonStop is checked before each pass, so setting it to false from outside stops
                // new passes; a pass in progress runs to its end first.
                while (bNonStop)
                {
                    using (var conTrans = new Transacao())
                    {
                        Repositorio.Services.Maintenance.LogIncluir plog = new LogIncluir(Services.Maintenance.Enums.enuCodigoServico.Ava_XMLDISTRIBUICAOService, EventoWindowsLog, EventoWindowsFonte, conTrans.getContext());
                        conTrans.SetProcedureLog(plog.GravaLog);

                        // Prunes dead SAC threads first so their keys free up and their requests
                        // can be started again in this same pass.
                        this.RemoveThreadListaSAC(plog);
                        // Expired requests are deleted before the queue is read, so their
                        // documents are not handed to new threads.
                        this.ExcluirSolicitacaoDownloadExpirada(conTrans, plog);

                        using (var sac_solicitacaodownloaddocumentoRepositorio = new sac_solicitacaodownloaddocumentoRepositorio(conTrans.getContext()))
                        {
                            // Convert.ToInt32 turns the setting into the PDF thread cap; with 0
                            // the cap check below breaks at once and no PDF thread is started.
                            Int32 nQuantidade = Convert.ToInt32(ParametroSistema.QuantidadeLimiteThreadPDF);
                            // A row is selected when either its XML or its cancellation XML is
                            // pending; ProcessarSAC checks each flag again before doing any work.
                            List<sac_solicitacaodownloaddocumento> lstSAC = sac_solicitacaodownloaddocumentoRepositorio.Get(x => x.situacaoxml == (int)Maintenance.Enums.enuSACXMLSituacao.Pendente
                                                                                                                              || x.situacaoxmlcancelamento == (int)Maintenance.Enums.enuSACXMLSituacao.Pendente).ToList();
                            
                            if (lstSAC.Count() > 0)
                            {
                                cGefu = "XML";
                                // The fixed key "XML" allows only one XML thread at a time; while
                                // it runs, new pending rows wait for a later pass, and that later
                                // pass re-reads them.
                                if (ControleExecucaoThreadSAC.Where(x => x.processo == "XML" && x.controle == cGefu).FirstOrDefault() == null)
                                {
                                    // The lambda captures the variable lstSACXML rather than
                                    // lstSAC, because lstSAC is reassigned to the PDF list below;
                                    // capturing lstSAC could hand the PDF rows to the XML thread.
                                    List<sac_solicitacaodownloaddocumento> lstSACXML = lstSAC;

                                    ControleEmissao objThread = new ControleEmissao();
                                    objThread.processo = "XML";
                                    objThread.controle = cGefu;
                                    objThread.dtexecucao = DateTime.Now;
                                    // The thread is started before being added to the list; only
                                    // this SAC thread reads or changes ControleExecucaoThreadSAC,
                                    // so nothing can see the list while it is half updated.
                                    objThread.thrd = new Thread(() => ThreadSAC("XML", lstSACXML));
                                    objThread.thrd.Start();
                                    ControleExecucaoThreadSAC.Add(objThread);

                                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThreadSAC", "ADICIONADO", objThread.processo + " " + objThread.controle);
                                }
                            }

                            // PDF work covers both the document PDF and the invoice PDF, so a row
                            // is selected when either one is pending.
                            lstSAC = sac_solicitacaodownloaddocumentoRepositorio.Get(x => x.situacaopdf == (int)Maintenance.Enums.enuSACXMLSituacao.Pendente
                                                                                       || x.situacaofatura == (int)Maintenance.Enums.enuSACXMLSituacao.Pendente).ToList();
                            if (lstSAC.Count() > 0)
                            {
                                // Groups pending rows by request id so each request is handled by
                                // one thread; for example four rows from request 7 and two from
                                // request 9 give two groups.
                                foreach (var item in lstSAC.GroupBy(x => new { x.idsolicitacao }).Select(y => new { IdSolicitacao = y.Key.idsolicitacao, listDoc = y }))
                                {
                                    // The cap counts all live PDF threads, including those started
                                    // in earlier passes; with a cap of 3 and one thread already
                                    // running, at most two more start in this pass.
                                    if (ControleExecucaoThreadSAC.Where(x => x.processo == "PDF").Count() >= nQuantidade) break;

                                    cGefu = String.Format("{0}", item.IdSolicitacao);
                                    // A request that already has a running thread is skipped so
                                    // two threads never process the same request's rows at once.
                                    if ( ControleExecucaoThreadSAC.Where(x => x.processo == "PDF" && x.controle == cGefu).FirstOrDefault() == null)
                                    {
                                        ControleEmissao objThread = new ControleEmissao();
                                        objThread.processo = "PDF";
                                        objThread.controle = cGefu;
                                        objThread.dtexecucao = DateTime.Now;
                                        // item.listDoc.ToList() is taken when the new thread runs
                                        // the lambda, giving it a list of its own rows rather than
                                        // the grouping.
                                        objThread.thrd = new Thread(() => ThreadSAC("PDF",item.listDoc.ToList()));
                                        objThread.thrd.Start();
                                        ControleExecucaoThreadSAC.Add(objThread);

                                        plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThreadSAC", "ADICIONADO", objThread.processo + " " + objThread.controle);
                                    }
                                }                                
                            }
                        }
                    }

                    // The loop also ends when the setting is turned off; in that case bNonStop is
                    // still true, so the join below is skipped and running SAC threads keep going
                    // on their own.
                    if (ParametroSistema.processarSACFilaDownload == false)
                    {
                        break;
                    }
                    else
                    {
                        // Skips the sleep once shutdown has been requested so the join below
                        // starts without waiting a full interval.
                        if (bNonStop)
                        {
                            Thread.Sleep(this.BuscaTempoPadrao(ParametroSistema.TempoPadraoSACFilaDownload));
                        }
                    }
                }

                // Finalizar todas as threads
                if (!bNonStop)
                {
                    // With bNonStop false, RemoveThreadListaSAC joins each live SAC thread, so
                    // this worker ends only after they finish; null means nothing is logged there.
                    this.RemoveThreadListaSAC(null);
                }
            }
            catch (Exception ex)
            {
                // Exceptions escaping the loop end the SAC worker; the registry in
                // ExecutarProcedimento then sees a dead thread and may start it again.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Entry point of each SAC child thread. Each thread gets its own Transacao and log, since
        /// one context must not be shared between threads.
        /// </summary>
        public void ThreadSAC(string pTipoGerar, List<sac_solicitacaodownloaddocumento> pLstSAC)
        {
            try
            {
                using (var conTrans = new Transacao())
                {
                    Repositorio.Services.Maintenance.LogIncluir plog = new LogIncluir(Services.Maintenance.Enums.enuCodigoServico.Ava_XMLDISTRIBUICAOService, EventoWindowsLog, EventoWindowsFonte, conTrans.getContext());
                    conTrans.SetProcedureLog(plog.GravaLog);

                    ProcessarSAC(pTipoGerar, pLstSAC, conTrans, plog);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Does the work for one batch of SAC download rows: with "XML" it fills emission and
        /// cancellation XML, with "PDF" it fills document and invoice PDFs. Each row is read again
        /// by id and only still-pending parts are processed, so rows picked up again by a later
        /// pass are not done twice. A failing row is logged and the loop goes on.
        /// </summary>
        public void ProcessarSAC(string pTipoGerar, List<sac_solicitacaodownloaddocumento> pLstSAC, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            if (pTipoGerar == "XML")
            {
                sac_solicitacaodownloaddocumento objSAC;
                foreach (var item in pLstSAC)
                {
                    try
                    {
                        using (var sac_solicitacaodownloaddocumentoRepositorio = new sac_solicitacaodownloaddocumentoRepositorio(pTransacao.getContext()))
                        {
                            // The row is loaded again because the list came from another thread's
                            // context; the fresh copy is what gets updated and saved.
                            objSAC = sac_solicitacaodownloaddocumentoRepositorio.Find(item.id);
                            // Re-checks the state so a row already finished by an earlier run is
                            // skipped.
                            if (objSAC.situacaoxml == (int)Maintenance.Enums.enuSACXMLSituacao.Pendente)
                            {

                                // Sequence 0 is passed because SAC rows are not queue rows; the
                                // value is only copied into the result.
                                RetornoXml retornoXml = SalvarXMLEmissao(item.tipodocumento, item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadornumero, item.serie, item.numero,
                                                                         item.chaveacesso, 0, pTransacao, plog);

                                if (retornoXml.sucesso)
                                {
                                    objSAC.situacaoxml = (int)Maintenance.Enums.enuSACXMLSituacao.Processado;
                                    objSAC.nomearquivoxml = retornoXml.nomeArquivoXml;
                                    objSAC.conteudoarquivoxml = retornoXml.conteudoarquivo;
                                    sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaoxml", "nomearquivoxml", "conteudoarquivoxml" });
                                }
                                else
                                {
                                    // A failed XML fetch is written to the request's own log
                                    // table, visible to the requester, before the row is set to
                                    // Erro.
                                    GravarLogSacDownload(objSAC.idsolicitacao, objSAC.id, Maintenance.Enums.enuTipoLog.Error, retornoXml.mensagem, pTransacao, plog);

                                    objSAC.situacaoxml = (int)Maintenance.Enums.enuSACXMLSituacao.Erro;
                                    sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaoxml" });
                                }
                                sac_solicitacaodownloaddocumentoRepositorio.SaveAll();
                            }

                            // The cancellation state is read from the list entry loaded by the
                            // parent thread, not from the row read again above.
                            if (item.situacaoxmlcancelamento == (int)Maintenance.Enums.enuSACXMLSituacao.Pendente)
                            {
                                #region Validação Cancelamento
                                // For CTe, a cancellation XML can exist only for a cancelled
                                // document; without a cancellation date the part is marked Forcado
                                // and the row moves on without fetching.
                                if (item.tipodocumento == 6)
                                {
                                    using (var repositorio = new conhecimentoRepositorio(pTransacao.getContext()))
                                    {
                                        DateTime? dataCancelamento = repositorio.Find(item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadornumero, item.serie, item.numero).dtcancelamento;
                                        if (dataCancelamento == null)
                                        {
                                            objSAC.situacaoxmlcancelamento = (Int32)Maintenance.Enums.enuSACXMLSituacao.Forcado;
                                            sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaoxmlcancelamento" });
                                            sac_solicitacaodownloaddocumentoRepositorio.SaveAll();
                                            // continue leaves the using blocks, so the
                                            // repositories are disposed before the next row.
                                            continue;
                                        }
                                    }
                                }
                                #endregion
                                // The folder and save arguments are false and null since SAC
                                // stores the XML in the row, not on disk.
                                RetornoXml retornoXml = SalvarXMLCancelamento(0, item.chaveacesso, item.tipodocumento, item.grupo, item.empresa, item.filial, item.unidade, null, item.diferenciadornumero.Value, item.serie.Value,
                                                                          (int)item.numero, 0, false, null, pTransacao, plog);

                                if (retornoXml.sucesso)
                                {
                                    objSAC.situacaoxmlcancelamento = (int)Maintenance.Enums.enuSACXMLSituacao.Processado;
                                    objSAC.nomearquivoxmlcancelamento = retornoXml.nomeArquivoXml;
                                    objSAC.conteudoarquivoxmlcancelamento = retornoXml.conteudoarquivo;
                                    sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaoxmlcancelamento", "nomearquivoxmlcancelamento", "conteudoarquivoxmlcancelamento" });
                                }
                                else
                                {
                                    GravarLogSacDownload(objSAC.idsolicitacao, objSAC.id, Maintenance.Enums.enuTipoLog.Error, retornoXml.mensagem, pTransacao, plog);

                                    objSAC.situacaoxmlcancelamento = (int)Maintenance.Enums.enuSACXMLSituacao.Erro;
                                    sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaoxmlcancelamento" });
                                }
                                sac_solicitacaodownloaddocumentoRepositorio.SaveAll();                                
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ProcessarSAC.XML", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                    }
                }
            }

            // The PDF branch repeats the pattern for the document PDF (situacaopdf) and the
            // invoice PDF (situacaofatura), each part handled only while pending.
            if (pTipoGerar == "PDF")
            {
                var lst = pLstSAC.ToList();
                foreach (var item in lst)
                {                    
                    fnc_avaproc_filaemail objSolicitacaoPDF = new fnc_avaproc_filaemail();                    
                    // A new AvaProc instance is created for each row.
                    AvaProc.AvaProc AvaProcWS = new AvaProc.AvaProc();
                    try
                    {
                        using (var sac_solicitacaodownloaddocumentoRepositorio = new sac_solicitacaodownloaddocumentoRepositorio(pTransacao.getContext()))
                        {
                            // Loaded again by id so that state changes made elsewhere since the
                            // list was built are seen.
                            var objSAC = sac_solicitacaodownloaddocumentoRepositorio.Find(item.id);
                            if (objSAC.situacaopdf == (int)Maintenance.Enums.enuSACXMLSituacao.Pendente)
                            {
                                objSolicitacaoPDF.tipodocumento = item.tipodocumento;
                                objSolicitacaoPDF.Grupo = item.grupo;
                                objSolicitacaoPDF.Empresa = item.empresa;
                                objSolicitacaoPDF.Filial = item.filial;
                                objSolicitacaoPDF.Unidade = item.unidade;
                                objSolicitacaoPDF.DiferenciadorNumero = item.diferenciadornumero;
                                objSolicitacaoPDF.Serie = item.serie;
                                objSolicitacaoPDF.NumeroSequencia = (Int32)item.numero;
                                // Default user code 1; the type branches below replace it with the
                                // document's own user where they read one.
                                objSolicitacaoPDF.CodigoUsuario = 1;
                                #region Ajustando a Query para o mesmo retorno do AvaProc
                                // Each branch reads the source document to fill the same fields
                                // AvaProc's own query would supply; a missing document throws here
                                // and the row's catch logs it.
                                if (objSolicitacaoPDF.tipodocumento == 6)  // CTe
                                {
                                    using (var repositorioConhecimento = new conhecimentoRepositorio(pTransacao.getContext()))
                                    {
                                        var objConhecimento = repositorioConhecimento.Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial, objSolicitacaoPDF.Unidade,
                                                                                           objSolicitacaoPDF.DiferenciadorNumero, objSolicitacaoPDF.Serie, objSolicitacaoPDF.NumeroSequencia);
                                        objSolicitacaoPDF.ChaveAcesso = objConhecimento.chaveacessocte;
                                        objSolicitacaoPDF.EmissaoEletronica = objConhecimento.emissaoeletronica;
                                        objSolicitacaoPDF.CodigoUsuario = objConhecimento.codigousuario;
                                    }
                                }
                                else if (objSolicitacaoPDF.tipodocumento == 10)  // NFSe
                                {
                                    using (var repositorioNFSe = new notafiscalservicoRepositorio(pTransacao.getContext()))
                                    {
                                        var objNFSe = repositorioNFSe.Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial, objSolicitacaoPDF.Unidade,
                                                                                           objSolicitacaoPDF.DiferenciadorNumero, objSolicitacaoPDF.Serie, objSolicitacaoPDF.NumeroSequencia);
                                        objSolicitacaoPDF.EmissaoEletronica = objNFSe.emissaoeletronica;
                                        objSolicitacaoPDF.CodigoUsuario = objNFSe.codigousuario;
                                    }
                                }
                                else if (objSolicitacaoPDF.tipodocumento == 23)  // Manifesto
                                {
                                    using (var repositorioManifesto = new manifestoRepositorio(pTransacao.getContext()))
                                    {
                                        var objManifesto = repositorioManifesto.Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial, objSolicitacaoPDF.Unidade,
                                                                                           objSolicitacaoPDF.DiferenciadorNumero, objSolicitacaoPDF.Serie, objSolicitacaoPDF.NumeroSequencia);
                                        objSolicitacaoPDF.CodigoUsuario = objManifesto.codigousuario;
                                    }
                                }
                                else if (objSolicitacaoPDF.tipodocumento == 76)  // ValePedagio
                                {
                                    using (var repositorioValePedagio = new valepedagioRepositorio(pTransacao.getContext()))
                                    {
                                        var objVP = repositorioValePedagio.Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial, objSolicitacaoPDF.Unidade,
                                                                                           objSolicitacaoPDF.DiferenciadorNumero, objSolicitacaoPDF.NumeroSequencia);
                                        objSolicitacaoPDF.CodigoUsuario = objVP.usuarioemissor;
                                    }
                                }
                                else if (objSolicitacaoPDF.tipodocumento == 24)  // Afretamento
                                {
                                    using (var repositorioAfretamento = new afretamentoRepositorio(pTransacao.getContext()))
                                    {
                                        var objAfretamento = repositorioAfretamento.Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial, objSolicitacaoPDF.Unidade,
                                                                                           objSolicitacaoPDF.DiferenciadorNumero, objSolicitacaoPDF.NumeroSequencia);
                                        objSolicitacaoPDF.CodigoUsuario = objAfretamento.usuarioemissor;
                                    }
                                }
                                else if (objSolicitacaoPDF.tipodocumento == 133)  // PagamentoEletronicoFrete
                                {
                                    using (var repositorioPEF = new pagamentoeletronicofreteRepositorio(pTransacao.getContext()))
                                    {
                                        var objPEF = repositorioPEF.Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.NumeroSequencia);
                                        // For type 133 the PEF administrator is passed in
                                        // tipodocumentoCCe, and no user code is read, so the
                                        // default 1 stays.
                                        objSolicitacaoPDF.tipodocumentoCCe = objPEF.administradorapef;
                                    }
                                }
                                else if (objSolicitacaoPDF.tipodocumento == 142)  // MDFe
                                {
                                    using (var repositorioMDFe = new manifestoeletronicoRepositorio(pTransacao.getContext()))
                                    {
                                        var objMDFe = repositorioMDFe.Find(objSolicitacaoPDF.Grupo, objSolicitacaoPDF.Empresa, objSolicitacaoPDF.Filial, objSolicitacaoPDF.Unidade,
                                                                                                    objSolicitacaoPDF.DiferenciadorNumero, objSolicitacaoPDF.Serie, objSolicitacaoPDF.NumeroSequencia);
                                        objSolicitacaoPDF.ChaveAcesso = objMDFe.chaveacessomdfe;
                                        objSolicitacaoPDF.EmissaoEletronica = 1;
                                        objSolicitacaoPDF.CodigoUsuario = objMDFe.codigousuario;
                                    }
                                }
                                #endregion

                                string sMensagemRetornoPDF = null;

                                // Here unit parameters and system path are null and EDIWS_RaizUrl
                                // is passed as the last argument, unlike the PDF copy path.
                                logemailenviado_anexo objLogEmailEnviadoAnexo = AvaProcWS.GerarPDF(objSolicitacaoPDF, 1, null, null, ParametroSistema.AvaWebRPT_Url
                                                                                , out sMensagemRetornoPDF, pTransacao, plog, ParametroSistema.EDIWS_RaizUrl);
                                // On failure the returned message is put into the SAC log text so
                                // the requester sees why.
                                if (objLogEmailEnviadoAnexo == null)
                                {
                                    string sMensagem = string.Format("Processo Abortado! Ocorreu um erro ao gerar o PDF: {0}", sMensagemRetornoPDF);
                                    GravarLogSacDownload(objSAC.idsolicitacao, objSAC.id, Maintenance.Enums.enuTipoLog.Error, sMensagem, pTransacao, plog);
                                    objSAC.situacaopdf = (int)Maintenance.Enums.enuSACXMLSituacao.Erro;
                                    sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaopdf" });
                                }
                                else
                                {
                                    objSAC.situacaopdf = (int)Maintenance.Enums.enuSACXMLSituacao.Processado;
                                    objSAC.nomearquivopdfdocumento = objLogEmailEnviadoAnexo.nomearquivo;
                                    objSAC.conteudoarquivopdfdocumento = objLogEmailEnviadoAnexo.conteudoarquivo;
                                    sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaopdf", "nomearquivopdfdocumento", "conteudoarquivopdfdocumento" });
                                }
                                sac_solicitacaodownloaddocumentoRepositorio.SaveAll();
                            }

                            // Invoice PDF handling runs even if the document PDF failed, since the
                            // two states are independent.
                            if (objSAC.situacaofatura == (Int32)Maintenance.Enums.enuSACXMLSituacao.Pendente)
                            {
                                #region Validação Cancelamento
                                if (item.tipodocumento == 6)
                                {
                                    using (var repositorio = new conhecimentoRepositorio(pTransacao.getContext()))
                                    {
                                        // A cancelled CTe gets no invoice PDF; its invoice part is
                                        // set to Forcado and the row is finished.
                                        DateTime? dataCancelamento = repositorio.Find(item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadornumero, item.serie, item.numero).dtcancelamento;
                                        if (dataCancelamento != null)
                                        {
                                            objSAC.situacaofatura = (Int32)Maintenance.Enums.enuSACXMLSituacao.Forcado;
                                            sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaofatura" });
                                            sac_solicitacaodownloaddocumentoRepositorio.SaveAll();
                                            continue;
                                        }
                                    }
                                }
                                // Rows with no linked invoice cannot have an invoice PDF, so that
                                // part is set to Forcado.
                                if (item.sequenciafatura == null)
                                {
                                    objSAC.situacaofatura = (Int32)Maintenance.Enums.enuSACXMLSituacao.Forcado;
                                    sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaofatura" });
                                    sac_solicitacaodownloaddocumentoRepositorio.SaveAll();
                                    continue;
                                }
                                #endregion
                                sac_solicitacaodownloaddocumento objEncontrado = null;
                                using (var sac_solicitacaodownloaddocumentoRepositorioAux = new sac_solicitacaodownloaddocumentoRepositorio(pTransacao.getContext()))
                                {
                                    // One invoice can cover many documents, so a PDF already
                                    // produced for the same invoice key is copied instead of
                                    // generated again. The filter does not include the request id,
                                    // so the copy can come from another request; for example,
                                    // three CTe on one invoice cause one generation and two
                                    // copies.
                                    objEncontrado = sac_solicitacaodownloaddocumentoRepositorioAux.Get(x => x.situacaofatura == (Int32)Maintenance.Enums.enuSACXMLSituacao.Processado
                                                                                                          && x.grupo == item.grupo
                                                                                                          && x.empresa == item.empresa
                                                                                                          && x.filialfatura == item.filialfatura
                                                                                                          && x.unidadefatura == item.unidadefatura
                                                                                                          && x.diferenciadornumerofatura == item.diferenciadornumerofatura
                                                                                                          && x.numerofatura == item.numerofatura
                                                                                                          ).FirstOrDefault();
                                }
                                if (objEncontrado != null)
                                {
                                    objSAC.situacaofatura = (Int32)Maintenance.Enums.enuSACXMLSituacao.Processado;
                                    objSAC.nomearquivopdffatura = objEncontrado.nomearquivopdffatura;
                                    objSAC.conteudoarquivopdffatura = objEncontrado.conteudoarquivopdffatura;
                                    sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaofatura", "nomearquivopdffatura", "conteudoarquivopdffatura" });
                                    sac_solicitacaodownloaddocumentoRepositorio.SaveAll();
                                    continue;
                                }
                                else
                                {
                                    fatura objFat;
                                    fnc_avaproc_filaemail objSolicitacaoPDFFat = new fnc_avaproc_filaemail();
                                    using (var repositorioFatura = new faturaRepositorio(pTransacao.getContext()))
                                    {
                                        objFat = repositorioFatura.Find(item.grupo, item.empresa, item.filialfatura, item.unidadefatura, item.sequenciafatura);
                                        // A missing invoice, a draft (Rascunho) or a cancelled
                                        // invoice gets no PDF; the part is set to Forcado.
                                        if (objFat == null || objFat.composicao == (Int32)enuFaturaComposicao.Rascunho || objFat.dtcancelamento != null)
                                        {
                                            objSAC.situacaofatura = (Int32)Maintenance.Enums.enuSACXMLSituacao.Forcado;
                                            sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaofatura" });
                                            sac_solicitacaodownloaddocumentoRepositorio.SaveAll();
                                            continue;
                                        }

                                        // Builds the invoice request with document type 7 and the
                                        // invoice's own key and user code.
                                        objSolicitacaoPDFFat.tipodocumento = 7;
                                        objSolicitacaoPDFFat.Grupo = objFat.grupo;
                                        objSolicitacaoPDFFat.Empresa = objFat.empresa;
                                        objSolicitacaoPDFFat.Filial = objFat.filial;
                                        objSolicitacaoPDFFat.Unidade = objFat.unidade;
                                        objSolicitacaoPDFFat.NumeroSequencia = objFat.sequencia;
                                        objSolicitacaoPDFFat.CodigoUsuario = objFat.codigousuario;
                                    }
                                    string sMensagemRetornoPDF = null;

                                    logemailenviado_anexo objLogEmailEnviadoAnexo = AvaProcWS.GerarPDF(objSolicitacaoPDFFat, 1, null, null, ParametroSistema.AvaWebRPT_Url
                                                                                      , out sMensagemRetornoPDF, pTransacao, plog, null);
                                    if (objLogEmailEnviadoAnexo == null)
                                    {
                                        string sMensagem = string.Format("Processo Abortado! Ocorreu um erro ao gerar o PDF: {0}", sMensagemRetornoPDF);
                                        GravarLogSacDownload(objSAC.idsolicitacao, objSAC.id, Maintenance.Enums.enuTipoLog.Error, sMensagem, pTransacao, plog);
                                        objSAC.situacaofatura = (int)Maintenance.Enums.enuSACXMLSituacao.Erro;
                                        sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaofatura" });
                                    }
                                    else
                                    {
                                        objSAC.situacaofatura = (int)Maintenance.Enums.enuSACXMLSituacao.Processado;
                                        objSAC.nomearquivopdffatura = objLogEmailEnviadoAnexo.nomearquivo;
                                        objSAC.conteudoarquivopdffatura = objLogEmailEnviadoAnexo.conteudoarquivo;
                                        sac_solicitacaodownloaddocumentoRepositorio.Atualizar(objSAC, new string[] { "situacaofatura", "nomearquivopdffatura", "conteudoarquivopdffatura" });
                                    }
                                }
                                // Saves whichever invoice state was set just above, Erro or
                                // Processado.
                                sac_solicitacaodownloaddocumentoRepositorio.SaveAll();
                            }
                        }
                    }                    
                    catch (Exception ex)
                    {
                        plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ProcessarSAC.PDF", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                    }
                }                
            }
        }

        /// <summary>
        /// Walks a copy of ControleExecucaoThreadSAC so items can be removed from the list during
        /// the loop. Finished threads are always removed; when bNonStop is false, live ones are
        /// joined first and then removed.
        /// </summary>
        private void RemoveThreadListaSAC(Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {
                List<ControleEmissao> lstThreads = ControleExecucaoThreadSAC.ToList();
                foreach (var item in lstThreads)
                {
                    // IsAlive is false once the thread has ended, by normal return or by
                    // exception, so its key becomes free for a new thread.
                    if (!item.thrd.IsAlive)
                    {
                        if(plog != null)
                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "RemoveThreadListaSAC", "REMOVIDO", item.processo + " " + item.controle);

                        ControleExecucaoThreadSAC.Remove(item);
                    }
                    else if (bNonStop == false)
                    {
                        // Join blocks until that thread ends, which makes shutdown wait for the
                        // work in progress.
                        item.thrd.Join();
                        ControleExecucaoThreadSAC.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                if (plog != null)
                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, "RemoveThreadListaSAC", 
                                    ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Adds one row to the SAC download log so a request's failures are visible to it. A
        /// failure here is only logged, so the caller's state update still happens.
        /// </summary>
        private void GravarLogSacDownload(Int64 pIdSolicitacaoDownload, Int64? pIdSolicitacaoDownloadDoc, Maintenance.Enums.enuTipoLog pTipoLog 
                                         , string pMensagem, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {
                using (var repositorio = new sac_solicitacaodownloadlogRepositorio(pTransacao.getContext()))
                {
                    var item = new sac_solicitacaodownloadlog();
                    // The id comes from a named sequence rather than from the database on insert,
                    // so it is known before Adicionar.
                    item.id = repositorio.Sequence("sac_solicitacaodownloadlog", "manutencao");
                    item.idsolicitacaodownload = pIdSolicitacaoDownload;
                    item.idsolicitacaodownloaddoc = pIdSolicitacaoDownloadDoc;
                    item.tipolog = (int)pTipoLog;
                    item.mensagem = pMensagem;
                    // New entries start as not read.
                    item.lido = (int)Maintenance.Enums.enuSimNao.Nao;
                    item.dtinc = DateTime.Now;
                    repositorio.Adicionar(item);
                    repositorio.SaveAll();
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".GravarLogSacDownload", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Deletes every download request whose dtexpira is at or before now, saving after each one
        /// so one failed delete does not roll back or stop the others.
        /// </summary>
        private void ExcluirSolicitacaoDownloadExpirada(Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {
                using (var repositorio = new sac_solicitacaodownloadRepositorio(pTransacao.getContext()))
                {
                    var lstSolicitacaoExpirada = repositorio.Get(x => x.dtexpira <= DateTime.Now).ToList();
                    foreach (var item in lstSolicitacaoExpirada)
                    {
                        try
                        {
                            // Each request is read again by id before Excluir, so the entity
                            // passed in is the tracked one from this repository.
                            var objItem = repositorio.Find(item.id);
                            repositorio.Excluir(objItem);
                            repositorio.SaveAll();
                        }
                        catch (Exception ex)
                        {
                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ExcluirSolicitacaoDownloadExpirada.Item", ex: ex
                                           , pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ExcluirSolicitacaoDownloadExpirada", ex: ex
                               , pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }
        #endregion

        #region ThreadXMLDistribuicao()
        /// <summary>
        /// Worker for XML distribution; it loops while either the directory copy or the FTP upload
        /// is enabled, and ends when both are off.
        /// </summary>
        private void ThreadXMLDistribuicao()
        {
            try
            {
                while (true)
                {
                    using (var conTrans = new Transacao())
                    {
                        Repositorio.Services.Maintenance.LogIncluir plog = new LogIncluir(Services.Maintenance.Enums.enuCodigoServico.Ava_XMLDISTRIBUICAOService, EventoWindowsLog, EventoWindowsFonte, conTrans.getContext());
                        conTrans.SetProcedureLog(plog.GravaLog);

                        this.ExecutarProcedimentoXMLDistribuicao(conTrans, plog);
                    }

                    if (ParametroSistema.XMLDistribuicao_Salvar == false && ParametroSistema.FTP_Enviar == false)
                    {
                        break;
                    }
                    else
                    {
                        Thread.Sleep(this.BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento));
                    }
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }
        #endregion

        #region ExecutarProcedimentoXMLDistribuicao()
        /// <summary>
        /// Handles every pending distribution row, oldest first. Stuck channels are reset, the row
        /// is checked, then the emission or cancellation XML is fetched, written to a folder if
        /// that channel is pending, and collected for FTP if that channel is pending. FTP uploads
        /// go in zipped batches of FTP_XMLPORARQUIVOCOMPACTADO files, and the last partial batch
        /// goes out after the loop.
        /// </summary>
        public void ExecutarProcedimentoXMLDistribuicao(Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            // Collects XML results waiting for FTP; it is reset after each batch upload so no file
            // is sent twice in one pass.
            List<RetornoXml> xmlParaDistribuicao = new List<RetornoXml>();
            string pastadestino = null;
            try
            {
                #region Processamento Pendentes
                using (var repositorioFilaXmlDistribuicao = new filaxmldistribuicaoRepositorio(pTransacao.getContext()))
                {
                    var lstItens = repositorioFilaXmlDistribuicao.Get(x => x.situacao == (Int32)enumSituacaoFilaXmlDistribuicao.Pendente).OrderBy(x => x.sequencia).ToList();
                    foreach (var item in lstItens)
                    {
                        try
                        {
                            // A row's own pastadestino takes priority over the global
                            // XMLDistribuicao_Caminho; both empty fails the check below when the
                            // directory channel is pending.
                            pastadestino = string.IsNullOrEmpty(item.pastadestino) ? ParametroSistema.XMLDistribuicao_Caminho : item.pastadestino;

                            // EmProcessamento at the start of a pass means an earlier run stopped
                            // midway; the channel is set back to Pendente if enabled, or to
                            // Desabilitado if turned off since.
                            if (item.situacaoenviodiretorio == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.EmProcessamento || item.situacaoenvioftp == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.EmProcessamento)
                            {
                                var obj = repositorioFilaXmlDistribuicao.Find(item.sequencia);
                                if (obj.situacaoenviodiretorio == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.EmProcessamento)
                                {
                                    if (ParametroSistema.XMLDistribuicao_Salvar == true)
                                    {
                                        obj.situacaoenviodiretorio = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente;
                                    }
                                    else
                                    {
                                        obj.situacaoenviodiretorio = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Desabilitado;                                        
                                    }
                                }
                                if (obj.situacaoenvioftp == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.EmProcessamento)
                                {
                                    if (ParametroSistema.FTP_Enviar == true)
                                    {
                                        obj.situacaoenvioftp = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente;
                                    }
                                    else
                                    {
                                        obj.situacaoenvioftp = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Desabilitado;
                                    }
                                    
                                }
                                // Saves both channel states together and then copies them into the
                                // list entry, so the checks below use the new values.
                                repositorioFilaXmlDistribuicao.Atualizar(obj, new string[] { "situacaoenviodiretorio", "situacaoenvioftp" });
                                repositorioFilaXmlDistribuicao.SaveAll();
                                item.situacaoenviodiretorio = obj.situacaoenviodiretorio;
                                item.situacaoenvioftp = obj.situacaoenvioftp;
                            }

                            // Work happens only if at least one channel is pending; rows whose
                            // channels are all in other states are skipped.
                            if (item.situacaoenviodiretorio == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente || item.situacaoenvioftp == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente)
                            {
                                #region Validando se pode gerar
                                string sErros = "";
                                // Accepted types are 6, 10, 12 and 142; all failed checks are
                                // gathered into one text joined by new lines, so the row records
                                // every reason at once.
                                var lstTipoDoc = new List<int>();
                                lstTipoDoc.Add(6);      // CTe
                                lstTipoDoc.Add(10);     // NFSe
                                lstTipoDoc.Add(12);     // NFSAnt
                                lstTipoDoc.Add(142);    // MDFe
                                if (lstTipoDoc.Contains(item.tipodocumento) == false)
                                {
                                    if (!string.IsNullOrEmpty(sErros))
                                    {
                                        sErros = sErros + Environment.NewLine;
                                    }
                                    sErros = sErros + string.Format("Tipo documento {0} não homologado.", item.tipodocumento);
                                }
                                // The folder is required only when the directory channel is
                                // pending, and the FTP address only when the FTP channel is
                                // pending.
                                if (item.situacaoenviodiretorio == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente && string.IsNullOrEmpty(pastadestino))
                                {
                                    if (!string.IsNullOrEmpty(sErros))
                                    {
                                        sErros = sErros + Environment.NewLine;
                                    }
                                    sErros = sErros + "Diretório envio não definido.";
                                }
                                if (item.situacaoenvioftp == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente && (string.IsNullOrEmpty(this.ParametroSistema.FTP_Endereco)))
                                {
                                    if (!string.IsNullOrEmpty(sErros))
                                    {
                                        sErros = sErros + Environment.NewLine;
                                    }
                                    sErros = sErros + "Endereço do FTP não definido.";
                                }
                                // On any check failure the row and every pending channel become
                                // Erro, and the message starts with "ERROS: "; non-pending
                                // channels keep their state.
                                if (string.IsNullOrEmpty(sErros) == false)
                                {
                                    var obj = repositorioFilaXmlDistribuicao.Find(item.sequencia);
                                    obj.situacao = (Int32)enumSituacaoFilaXmlDistribuicao.Erro;
                                    if (obj.situacaoenviodiretorio == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente)
                                    {
                                        obj.situacaoenviodiretorio = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Erro;
                                    }
                                    if (obj.situacaoenvioftp == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente)
                                    {
                                        obj.situacaoenvioftp = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Erro;
                                    }
                                    obj.mensagemretorno = string.Format("ERROS: {0}", sErros);
                                    repositorioFilaXmlDistribuicao.Atualizar(obj, new string[] { "situacao", "situacaoenviodiretorio", "situacaoenvioftp", "mensagemretorno" });
                                    repositorioFilaXmlDistribuicao.SaveAll();
                                    item.situacaoenviodiretorio = obj.situacaoenviodiretorio;
                                    item.situacaoenvioftp = obj.situacaoenvioftp;
                                    continue;
                                }
                                #endregion

                                RetornoXml retornoXml = new RetornoXml();
                                // Emission rows fetch the emission XML; every other tipo is
                                // treated as a cancellation and needs sequenciaevento, whose cast
                                // throws if it is null.
                                if (item.tipo == (Int32)enumtipoFilaXmlDistribuicao.Emissao)
                                {
                                    retornoXml = this.SalvarXMLEmissao((Int32)item.tipodocumento, (Int32)item.grupo, (Int32)item.empresa, item.filial, item.unidade, item.diferenciadornumero, item.serie, item.numero,
                                                                       item.chaveacesso, item.sequencia, pTransacao, plog);
                                }
                                else
                                {
                                    retornoXml = this.SalvarXMLCancelamento((Int64)item.sequenciaevento, item.chaveacesso, (Int32)item.tipodocumento, (Int32)item.grupo, (Int32)item.empresa, (Int32)item.filial
                                                                            , (Int32)item.unidade, item.cnpjcpfcodigoemissor, (Int32)item.diferenciadornumero, (Int32)item.serie, (Int32)item.numero, item.sequencia
                                                                            , this.ParametroSistema.XMLDistribuicao_Salvar, (!string.IsNullOrEmpty(item.pastadestino) ? item.pastadestino : ParametroSistema.XMLDistribuicao_Caminho) , pTransacao, plog);
                                }

                                // A fetch failure marks each pending channel as error with the
                                // fetch message; the row is then skipped and not sent anywhere.
                                if (retornoXml.sucesso == false)
                                {
                                    // Marcar Erro
                                    var obj = repositorioFilaXmlDistribuicao.Find(item.sequencia);
                                    if (obj.situacaoenviodiretorio == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente)
                                    {
                                        this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_Diretorio, true, retornoXml.mensagem, item, true, false, pTransacao, plog);
                                    }
                                    if (obj.situacaoenvioftp == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente)
                                    {
                                        this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_FTP, true, retornoXml.mensagem, item, true, false, pTransacao, plog);
                                    }
                                    item.situacaoenviodiretorio = obj.situacaoenviodiretorio;
                                    item.situacaoenvioftp = obj.situacaoenvioftp;
                                    continue;
                                }

                                // The directory write happens per row; ProcessarEnvioDiretorio
                                // marks the directory channel itself, success or error.
                                if (item.situacaoenviodiretorio == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente)
                                {
                                    this.ProcessarEnvioDiretorio(pTransacao, plog, item, retornoXml, pastadestino);
                                }

                                if (item.situacaoenvioftp == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente)
                                {
                                    xmlParaDistribuicao.Add(retornoXml);
                                    // Se for enviar para distribuição FTP
                                    if (xmlParaDistribuicao != null)
                                    {
                                        // Sends when the batch reaches FTP_XMLPORARQUIVOCOMPACTADO
                                        // files; with 50, the 50th pending-FTP row triggers an
                                        // upload of 50 files. A value of 0 or less makes every row
                                        // upload alone, since a count of 1 already meets it.
                                        if (xmlParaDistribuicao.Count() >= ParametroSistema.FTP_XMLPORARQUIVOCOMPACTADO)
                                        {
                                            this.EnviarFTP(xmlParaDistribuicao, pTransacao, plog);
                                            xmlParaDistribuicao = new List<RetornoXml>();
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A row-level exception gets a text made of message, inner exception
                            // and stack trace for mensagemretorno.
                            string sMensagemException = ex.Message == null ? "" : ex.Message;
                            string sInnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                            string sStackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                            string erroMensagem = string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", sMensagemException, sInnerException, sStackTrace);
                            // Only the directory channel is marked here, and only if it is still
                            // pending; the FTP channel keeps its current state.
                            if (item.situacaoenviodiretorio == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Pendente)
                            {
                                this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_Diretorio, true, erroMensagem, item, true, false, pTransacao, plog);
                            }
                        }
                    }

                    // Uploads the remainder smaller than one batch, for example the last 20 of 120
                    // rows with a batch of 50; this happens only when FTP_Enviar is still true.
                    if (xmlParaDistribuicao != null && ParametroSistema.FTP_Enviar == true && xmlParaDistribuicao.Count() > 0)
                    {
                        this.EnviarFTP(xmlParaDistribuicao, pTransacao, plog);
                        xmlParaDistribuicao = new List<RetornoXml>();
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoXMLDistribuicao"
                    , ex: ex, pGravarEvento: true
                    , pEventoWindowsLog: EventoWindowsLog
                    , pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Fetches the emission XML of one document and returns it with a file name in a
        /// RetornoXml, starting from success and changing to failure with a message on any problem.
        /// NFSe comes from the NFSe web service; every other type comes from the database export
        /// function. Exceptions become a failure result instead of leaving the method.
        /// </summary>
        private RetornoXml SalvarXMLEmissao(int pTipoDocumento, int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, int? pDiferenciadorNumero, int? pSerie, long? pNumeroSequencia,
                                            string pChaveAcesso, long pSequenciaFila, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            RetornoXml pRetornoXML = new RetornoXml();
            pRetornoXML.sucesso = true;
            pRetornoXML.mensagem = "Sucesso!";
            pRetornoXML.tipo = (int)enumtipoFilaXmlDistribuicao.Emissao;
            pRetornoXML.tipodocumento = pTipoDocumento;
            pRetornoXML.chaveacesso = pChaveAcesso;
            pRetornoXML.sequenciaFila = pSequenciaFila;

            try
            {
                // Type 10 builds its name from the document key: grupo 1, empresa 2, filial 3,
                // unidade 4, diferenciador 0, serie 1, numero 55 give 10-1-2-3-4-0-1-55, with no
                // extension. The .Value reads throw on null parts and the catch turns that into a
                // failure.
                if (pTipoDocumento == 10)    // NFSe
                {
                    pRetornoXML.nomeArquivoXml = string.Format("10-{0}-{1}-{2}-{3}-{4}-{5}-{6}", pGrupo, pEmpresa, pFilial.Value, pUnidade.Value
                                                              , pDiferenciadorNumero.Value, pSerie.Value, (int)pNumeroSequencia.Value);
                    
                    // Adds a trailing slash to the EDIWS root so the service path can be appended
                    // directly.
                    string sUrlEDIWS = this.ParametroSistema.EDIWS_RaizUrl;
                    if (sUrlEDIWS.Substring(sUrlEDIWS.Length - 1, 1) != "/")
                    {
                        sUrlEDIWS = sUrlEDIWS + "/";
                    }

                    using (NFSe nfsews = new NFSe())
                    {
                        nfsews.Url = sUrlEDIWS + "DrateVio/EDIWS/NFSe.asmx";
                        string retorno = nfsews.PegarXmlEnvioPrefeitura(pGrupo, pEmpresa, pFilial.Value, pUnidade.Value, pDiferenciadorNumero.Value, pSerie.Value, (int)pNumeroSequencia.Value);
                        pRetornoXML.conteudoarquivo = retorno;
                        if (string.IsNullOrEmpty(pRetornoXML.conteudoarquivo) == true)
                        {
                            pRetornoXML.sucesso = false;
                            pRetornoXML.mensagem = "Processo Abortado! Ocorreu um erro ao buscar o XML.";
                            return pRetornoXML;
                        }
                    }
                }
                else
                {
                    // The name is the access key plus a type suffix: -mdfe.xml for 142, -cte.xml
                    // for 6, and -nfe.xml for the other types that reach here, such as 12.
                    if (pTipoDocumento == 142)    // MDFe
                    {
                        pRetornoXML.nomeArquivoXml = pChaveAcesso + "-mdfe.xml";
                    }
                    else
                    {
                        pRetornoXML.nomeArquivoXml = pChaveAcesso + "-" + (pTipoDocumento == 6 ? "cte" : "nfe") + ".xml";
                    }
                    
                    fnc_documentoeletronico_exportarxml objXML;
                    var documentoEletronicoXMLFuncao = new fnc_documentoeletronico_exportarxmlFuncao(pTransacao.getContext());
                    // Event type Null asks the export function for the emission XML; only its
                    // first row is used, and no row means failure.
                    objXML = documentoEletronicoXMLFuncao.Executar(pTipoDocumento, pChaveAcesso, (Int32)enuDocumentoEletronicoTipoEvento.Null).FirstOrDefault();
                    if (objXML == null)
                    {
                        pRetornoXML.sucesso = false;
                        pRetornoXML.mensagem = "Processo Abortado! Não foi possível obter o XML do documento.";
                        return pRetornoXML;
                    }
                    pRetornoXML.conteudoarquivo = objXML.conteudoxml;
                    if (string.IsNullOrEmpty(pRetornoXML.conteudoarquivo) == true)
                    {
                        pRetornoXML.sucesso = false;
                        pRetornoXML.mensagem = "Processo Abortado! Ocorreu um erro ao buscar o XML.";
                        return pRetornoXML;
                    }
                }
            }
            catch (Exception ex)
            {
                string sMensagemException = ex.Message == null ? "" : ex.Message;
                string sInnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string sStackTrace = ex.StackTrace == null ? "" : ex.StackTrace;

                pRetornoXML.sucesso = false;
                pRetornoXML.mensagem = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", sMensagemException, sInnerException, sStackTrace);
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".Consultar"
                               , ex: ex, pGravarEvento: true
                               , pEventoWindowsLog: EventoWindowsLog
                               , pEventoWindowsFonte: EventoWindowsFonte);
            }

            return pRetornoXML;
        }

        /// <summary>
        /// Fetches the cancellation XML of one document from the database export function and
        /// returns it named with the access key plus -canc.xml. An empty content, or an exception
        /// such as a missing row, becomes a failure result with a message.
        /// </summary>
        private RetornoXml SalvarXMLCancelamento(long pSequenciaEvento, string pChaveAcesso, int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, int pUnidade, string pCnpjCpfCodigoEmissor
                                    , int pDiferenciadorNumero, int pSerie, int pNumero, long pSequenciaFila, bool bSalvarArquivo, string pPastaDestino
                                    , Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            RetornoXml pRetornoXML = new RetornoXml();
            pRetornoXML.sucesso = true;
            pRetornoXML.mensagem = "Sucesso!";
            pRetornoXML.tipo = (int)enumtipoFilaXmlDistribuicao.Cancelamento;
            pRetornoXML.tipodocumento = pTipoDocumento;
            pRetornoXML.chaveacesso = pChaveAcesso;
            pRetornoXML.sequenciaFila = pSequenciaFila;

            try
            {
                string sNomeArquivo = pChaveAcesso + "-canc.xml";

                fnc_documentoeletronico_exportarxml objXML;                
                var documentoEletronicoXMLFuncao = new fnc_documentoeletronico_exportarxmlFuncao(pTransacao.getContext());
                // Event type Cancelamento selects the cancellation event XML; if no row comes
                // back, the content read below throws and the catch reports failure with the
                // exception text.
                objXML = documentoEletronicoXMLFuncao.Executar(pTipoDocumento, pChaveAcesso, (Int32)enuDocumentoEletronicoTipoEvento.Cancelamento).FirstOrDefault();
                pRetornoXML.nomeArquivoXml = sNomeArquivo;
                pRetornoXML.conteudoarquivo = objXML.conteudoxml;
                if (string.IsNullOrEmpty(pRetornoXML.conteudoarquivo) == true)
                {
                    pRetornoXML.sucesso = false;
                    pRetornoXML.mensagem = "Processo Abortado! Ocorreu um erro ao buscar o XML.";
                    return pRetornoXML;
                }
            }
            catch (Exception ex)
            {
                string sMensagemException = ex.Message == null ? "" : ex.Message;
                string sInnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string sStackTrace = ex.StackTrace == null ? "" : ex.StackTrace;

                pRetornoXML.sucesso = false;
                pRetornoXML.mensagem = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", sMensagemException, sInnerException, sStackTrace);
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".Consultar"
                                , ex: ex, pGravarEvento: true
                                , pEventoWindowsLog: EventoWindowsLog
                                , pEventoWindowsFonte: EventoWindowsFonte);
            }

            return pRetornoXML;
        }

        /// <summary>
        /// Writes one XML to the distribution folder and marks the directory channel. It first
        /// finds the emitter cnpj and the client number, either from the database when the row has
        /// filial and numero, or from the lot and the XML itself for emission rows without them.
        /// Either value missing marks the channel as error, and any exception is also recorded as a
        /// directory error.
        /// </summary>
        private void ProcessarEnvioDiretorio(Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog, Repositorio.Entidades.Repositorios.filaxmldistribuicao pRegistro, RetornoXml pRetornoXML, string pPastaDestino)
        {            
            try
            {
                string filial_cnpj = "";
                string sCNPJCliente = "";

                // With filial and numero the key of the document is known, so both cnpjs come from
                // database rows; a document not found leaves the client empty, which ends as an
                // error below.
                if (pRegistro.filial != null && pRegistro.numero != null)
                {
                    using (var repositorioFilial = new filialRepositorio(pTransacao.getContext()))
                    {
                        var objFilial = repositorioFilial.Find(pRegistro.grupo, pRegistro.empresa, (int)pRegistro.filial);
                        filial_cnpj = objFilial.cnpj;
                    }

                    if (pRegistro.tipodocumento == 6)  // CTe
                    {
                        using (var repositorioConhecimento = new conhecimentoRepositorio(pTransacao.getContext()))
                        {
                            conhecimento objConhecimento = repositorioConhecimento.Find(pRegistro.grupo, pRegistro.empresa, pRegistro.filial, pRegistro.unidade,
                                                                                        pRegistro.diferenciadornumero, pRegistro.serie, pRegistro.numero);
                            if (objConhecimento != null)
                            {
                                // Same rule as the PDF copy: 1 uses the sender, 2 the recipient,
                                // and any other value the freight payer.
                                if (this.ParametroSistema.XMLDistribuicao_PastaPorCliente_CTe == 1)
                                    sCNPJCliente = objConhecimento.remetente;
                                else if (this.ParametroSistema.XMLDistribuicao_PastaPorCliente_CTe == 2)
                                    sCNPJCliente = objConhecimento.destinatario;
                                else
                                    sCNPJCliente = objConhecimento.cnpjcpfcodigopagadorfrete;
                            }
                        }
                    }
                    else if (pRegistro.tipodocumento == 10)  // NFSe
                    {
                        using (var repositorioNFSe = new notafiscalservicoRepositorio(pTransacao.getContext()))
                        {
                            notafiscalservico objNFSe = repositorioNFSe.Find(pRegistro.grupo, pRegistro.empresa, pRegistro.filial, pRegistro.unidade, pRegistro.diferenciadornumero
                                                                             , pRegistro.serie, pRegistro.numero);
                            if (objNFSe != null)
                            {
                                sCNPJCliente = objNFSe.cnpjcpfcodigo;
                            }
                        }
                    }
                    else if (pRegistro.tipodocumento == 12)  // NFSAnt
                    {
                        using (var repositorioNFSAnt = new notafiscalsaidaRepositorio(pTransacao.getContext()))
                        {
                            notafiscalsaida objNFSAnt = repositorioNFSAnt.Find(pRegistro.grupo, pRegistro.empresa, pRegistro.filial, pRegistro.unidade, pRegistro.cnpjcpfcodigoemissor,
                                                                               pRegistro.diferenciadornumero, pRegistro.serie, pRegistro.numero);
                            if (objNFSAnt != null)
                            {
                                sCNPJCliente = objNFSAnt.cnpjcpfcodigo;
                            }
                        }
                    }
                    else if (pRegistro.tipodocumento == 142)  // MDFe
                    {
                        // MDFe has no client on the document row, so the filial's own cnpj fills
                        // the client level.
                        sCNPJCliente = filial_cnpj;
                    }
                }
                else if (pRegistro.tipo == (Int32)enumtipoFilaXmlDistribuicao.Emissao)
                {
                    // Rows without filial or numero only carry lot data; this path handles
                    // emission rows of types 6, 12 and 142, and other types leave both cnpjs
                    // empty.
                    if (pRegistro.tipodocumento == 6 || pRegistro.tipodocumento == 12 || pRegistro.tipodocumento == 142)
                    {
                        using (var repositorioDocumentoeletronicoLote = new documentoeletronicolote_documentoRepositorio(pTransacao.getContext()))
                        {
                            // The filial comes from the lot (grupo, empresa, uf, tipodocumento,
                            // numerolote); a missing lot throws and the catch marks the directory
                            // channel as error.
                            documentoeletronicolote objDocumentoEletronicoLote = new documentoeletronicoloteRepositorio(pTransacao.getContext()).Find(pRegistro.grupo, pRegistro.empresa, pRegistro.uf,
                                                                                                                                                    pRegistro.tipodocumento, pRegistro.numerolote);
                            filial_cnpj = new filialRepositorio(pTransacao.getContext()).Find(objDocumentoEletronicoLote.grupo, objDocumentoEletronicoLote.empresa, objDocumentoEletronicoLote.filial).cnpj;
                        }

                        // Preparar para pegar o cnpj do cliente e comparar com os clientes da lista de copia para
                        XmlDocument mydoc = new XmlDocument();
                        // A null XmlResolver stops LoadXml from fetching external resources named
                        // in the document, such as a DTD.
                        mydoc.XmlResolver = null;
                        mydoc.LoadXml(pRetornoXML.conteudoarquivo);

                        if (pRegistro.tipodocumento == 6)  // CTe
                        {
                            // The first infCte element gates the lookup; a document without it
                            // keeps the client empty, which becomes an error below.
                            XmlNode NodeCTe = mydoc.GetElementsByTagName("infCte")[0];

                            if (NodeCTe != null)
                            {
                                XmlNode methodNodeDest;
                                // Only the value 1 selects the sender here; any other value, 2 or
                                // 0 alike, uses the recipient, which differs from the database
                                // path above, where other values use the payer.
                                if (this.ParametroSistema.XMLDistribuicao_PastaPorCliente_CTe == 1)
                                {
                                    // A leading // makes the XPath search from the document root,
                                    // so this finds the first rem/CNPJ anywhere, not only under
                                    // infCte; local-name() matches regardless of namespace. CPF is
                                    // tried when CNPJ is absent.
                                    methodNodeDest = NodeCTe.SelectSingleNode("//*[local-name()='rem']/*[local-name()='CNPJ']");
                                    if (methodNodeDest == null)
                                    {
                                        methodNodeDest = NodeCTe.SelectSingleNode("//*[local-name()='rem']/*[local-name()='CPF']");
                                    }
                                }
                                else
                                {
                                    methodNodeDest = NodeCTe.SelectSingleNode("//*[local-name()='dest']/*[local-name()='CNPJ']");
                                    if (methodNodeDest == null)
                                    {
                                        methodNodeDest = NodeCTe.SelectSingleNode("//*[local-name()='dest']/*[local-name()='CPF']");
                                    }
                                }
                                // If neither CNPJ nor CPF was found the node is null and this line
                                // throws; the catch then records that exception as the directory
                                // error.
                                sCNPJCliente = methodNodeDest.InnerXml;
                            }
                        }
                        else if (pRegistro.tipodocumento == 12)  // NFSAnt
                        {
                            XmlNode NodeNFSe = mydoc.GetElementsByTagName("infNFe")[0];
                            if (NodeNFSe != null)
                            {
                                XmlNode methodNodeDest = null;
                                methodNodeDest = NodeNFSe.SelectSingleNode("//*[local-name()='dest']/*[local-name()='CNPJ']");
                                if (methodNodeDest == null)
                                {
                                    methodNodeDest = NodeNFSe.SelectSingleNode("//*[local-name()='dest']/*[local-name()='CPF']");
                                }
                                sCNPJCliente = methodNodeDest.InnerXml;
                            }
                        }
                        else if (pRegistro.tipodocumento == 142)  // MDFe
                        {
                            XmlNode NodeCTe = mydoc.GetElementsByTagName("infMDFe")[0];
                            if (NodeCTe != null)
                            {
                                XmlNode methodNodeDest = null;                                
                                methodNodeDest = NodeCTe.SelectSingleNode("//*[local-name()='emit']/*[local-name()='CNPJ']");
                                if (methodNodeDest == null)
                                {
                                    methodNodeDest = NodeCTe.SelectSingleNode("//*[local-name()='emit']/*[local-name()='CPF']");
                                }
                                sCNPJCliente = methodNodeDest.InnerXml;
                            }
                        }                        
                    }
                }

                // Both numbers are needed because CaminhoArquivo may use either as a folder name;
                // an empty one stops the write and marks the directory channel as error.
                if (string.IsNullOrEmpty(filial_cnpj) == true)
                {
                    this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_Diretorio, true, "Processo Abortado! Não foi possível definir o cliente do documento.", pRegistro, true, false, pTransacao, plog);
                    return;
                }
                if (string.IsNullOrEmpty(sCNPJCliente) == true)
                {
                    this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_Diretorio, true, "Processo Abortado! Não foi possível definir o cliente do documento.", pRegistro, true, false, pTransacao, plog);
                    return;
                }

                // Builds the target folder with the XMLDistribuicao_PastaPor settings; see
                // CaminhoArquivo for the level order.
                string pasta = this.CaminhoArquivo(pRegistro.tipodocumento, filial_cnpj, sCNPJCliente, pPastaDestino, this.ParametroSistema.XMLDistribuicao_PastaPorEmitente
                                                  , this.ParametroSistema.XMLDistribuicao_PastaPorDocumento, this.ParametroSistema.XMLDistribuicao_PastaPorCliente);
                string filePath = Path.Combine(pasta, pRetornoXML.nomeArquivoXml);

                if (!Directory.Exists(pasta))
                {
                    Directory.CreateDirectory(pasta);
                }

                // An existing file is kept and not rewritten, and the channel is still marked as
                // success below, so reprocessing a row leaves the first copy in place.
                if (!File.Exists(filePath))
                {
                    Arquivo.GravarArquivo(pasta, pRetornoXML.nomeArquivoXml, pRetornoXML.conteudoarquivo);
                }
            }
            catch(Exception ex)
            {
                string sMensagemException = ex.Message == null ? "" : ex.Message;
                string sInnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string sStackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                string erroMensagem = string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", sMensagemException, sInnerException, sStackTrace);

                this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_Diretorio, true, erroMensagem, pRegistro, true, false
                                          , pTransacao, plog);
                return;
            }
            // Reached only when no exception occurred; marks the directory channel as sent and may
            // close or delete the row.
            this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_Diretorio, false, null, pRegistro, true, false, pTransacao, plog);
            return;
        }

        #region ExecutarProcedimento()
        /// <summary>
        /// Entry point that sets up the workers. It loads the settings on the first call and
        /// reloads them after TempoPadraoParametrosRecarregar minutes, records the service's last
        /// run, drops finished threads, then starts each enabled worker whose key is not yet in
        /// ControleExecucaoThread. Repeated calls therefore never run two copies of the same
        /// worker.
        /// </summary>
        public void ExecutarProcedimento()
        {
            try
            {
                using (var conTrans = new Transacao())
                {
                    Repositorio.Services.Maintenance.LogIncluir plog = null;
                    try
                    {
                        plog = new LogIncluir(Services.Maintenance.Enums.enuCodigoServico.Ava_XMLDISTRIBUICAOService, EventoWindowsLog, EventoWindowsFonte, conTrans.getContext());
                        conTrans.SetProcedureLog(plog.GravaLog);

                        // The first call creates the settings object; later calls reload into the
                        // same object, so running workers keep the reference they already use.
                        if (ParametroSistema == null)
                        {
                            ParametroSistema = new Ava_XMLDISTRIBUICAOService(EventoWindowsLog, EventoWindowsFonte, conTrans.getContext());
                            dtHoraCarregamentoParametro = DateTime.Now;
                        }
                        else
                        {
                            // With 15 as the setting, a call made 15 minutes or more after the
                            // last load reloads the settings; with 0 every call reloads.
                            if (DateTime.Now - dtHoraCarregamentoParametro >= new TimeSpan(0, ParametroSistema.TempoPadraoParametrosRecarregar, 0))
                            {
                                ParametroSistema.CarregarParametros(conTrans.getContext());
                                dtHoraCarregamentoParametro = DateTime.Now;
                            }
                        }

                        // Records the run time for this service code, so service monitoring can
                        // see the service is alive even if no queue work happens.
                        var atualizarUltimaExecucaoFuncao = new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(conTrans.getContext());
                        atualizarUltimaExecucaoFuncao.Executar(ParametroSistema.CodigoServico, null);
                    }
                    catch (Exception ex)
                    {
                        plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".ExecutarProcedimento_ErroCarregarParametros", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                    }

                    // Dead threads are removed before the checks below so a worker that ended, by
                    // its flag or by an exception, can be started again in this call.
                    this.RemoveThreadLista(plog);

                    // The XML worker is needed if either the directory or the FTP channel is
                    // enabled, matching the worker's own exit rule.
                    if (ParametroSistema.XMLDistribuicao_Salvar == true || ParametroSistema.FTP_Enviar == true)
                    {
                        // Each worker uses the same fixed text as processo and controle; its
                        // presence in the list means it is running and must not be started again.
                        if (ControleExecucaoThread.Where(x => x.processo == "XMLDistribuicao" && x.controle == "XMLDistribuicao").FirstOrDefault() == null)
                        {
                            ControleEmissao objThread = new ControleEmissao();
                            objThread.processo = "XMLDistribuicao";
                            objThread.controle = "XMLDistribuicao";
                            objThread.dtexecucao = DateTime.Now;
                            // Each started worker is stored with its key and start time so later
                            // calls can test IsAlive.
                            objThread.thrd = new Thread(() => ThreadXMLDistribuicao());
                            objThread.thrd.Start();
                            ControleExecucaoThread.Add(objThread);

                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", "ADICIONADO", objThread.processo + " " + objThread.controle);
                        }
                    }

                    if (ParametroSistema.PDF_Salvar == true)
                    {
                        if (ControleExecucaoThread.Where(x => x.processo == "copiaPDF" && x.controle == "copiaPDF").FirstOrDefault() == null)
                        {
                            ControleEmissao objThread = new ControleEmissao();
                            objThread.processo = "copiaPDF";
                            objThread.controle = "copiaPDF";
                            objThread.dtexecucao = DateTime.Now;
                            objThread.thrd = new Thread(() => ThreadCopiaPDF());
                            objThread.thrd.Start();
                            ControleExecucaoThread.Add(objThread);

                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", "ADICIONADO", objThread.processo + " " + objThread.controle);
                        }
                    }

                    if (ParametroSistema.processarSACFilaDownload == true)
                    {
                        if (ControleExecucaoThread.Where(x => x.processo == "SACFilaDownload" && x.controle == "SACFilaDownload").FirstOrDefault() == null)
                        {
                            ControleEmissao objThread = new ControleEmissao();
                            objThread.processo = "SACFilaDownload";
                            objThread.controle = "SACFilaDownload";
                            objThread.dtexecucao = DateTime.Now;
                            objThread.thrd = new Thread(() => ExecutarProcedimentoSAC());
                            objThread.thrd.Start();
                            ControleExecucaoThread.Add(objThread);

                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", "ADICIONADO", objThread.processo + " " + objThread.controle);
                        }
                    }

                    if (ParametroSistema.processarSincronizacaoArmazenamento == true)
                    {
                        if (ControleExecucaoThread.Where(x => x.processo == "ArmazenamentoSincronizacao" && x.controle == "ArmazenamentoSincronizacao").FirstOrDefault() == null)
                        {
                            ControleEmissao objThread = new ControleEmissao();
                            objThread.processo = "ArmazenamentoSincronizacao";
                            objThread.controle = "ArmazenamentoSincronizacao";
                            objThread.dtexecucao = DateTime.Now;
                            objThread.thrd = new Thread(() => ThreadArmazenamentoSincronizacao());
                            objThread.thrd.Start();
                            ControleExecucaoThread.Add(objThread);

                            plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", "ADICIONADO", objThread.processo + " " + objThread.controle);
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

        /// <summary>
        /// Builds a folder path from a base and up to three optional levels in fixed order: emitter
        /// number, document type, client number. For example, base D:\XML with all three on, type
        /// 6, emitter E and client C gives D:\XML\E\CTe\C. An empty segment leaves the path
        /// unchanged, and a null one makes Path.Combine throw.
        /// </summary>
        private string CaminhoArquivo(int pTipoDocumento, string pCNPJCPFEmissor, string pCNPJCPFCodigo, string pPastadestino, bool pPastaPorEmitente
                                      , bool pPastaPorDocumento, bool pPastaPorCliente)
        {
            // An empty pPastadestino falls back to XMLDistribuicao_Caminho, even when the caller
            // is the PDF copy, which passes PDF_Caminho here.
            string sPasta = !string.IsNullOrEmpty(pPastadestino) ? pPastadestino : this.ParametroSistema.XMLDistribuicao_Caminho;
            
            if (pPastaPorEmitente == true)
            {
                sPasta = Path.Combine(sPasta, pCNPJCPFEmissor);
            }
            // 142 maps to MDFe, 6 to CTe, and every other type, 10 and 12 included, to NFe.
            if (pPastaPorDocumento == true)
            {
                if (pTipoDocumento == 142)  
                {
                    sPasta = Path.Combine(sPasta, "MDFe");
                }
                else
                {
                    sPasta = Path.Combine(sPasta, pTipoDocumento == 6 ? "CTe" : "NFe");
                }
            }
            if (pPastaPorCliente == true)
            {
                sPasta = Path.Combine(sPasta, pCNPJCPFCodigo);
            }
            return sPasta;
        }

        /// <summary>
        /// Uploads a batch of XML results as one zip over FTP and marks each batch row's FTP
        /// channel as sent, or as error with the exception text if any step fails. The files are
        /// written to a temporary timestamped folder under TEMP, zipped next to it, read into
        /// memory and uploaded; the folder is always removed afterwards, and the zip unless
        /// FTP_ManterZIPPastaTemporaria is on.
        /// </summary>
        private void EnviarFTP(List<RetornoXml> xmldist, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            var cultureInfoPtBR = new CultureInfo("pt-BR");
            // The zip name is a fourteen-digit timestamp to the second plus _XmlCompactado.zip, so
            // two batches in the same second would get the same name.
            string zip = DateTime.Now.ToString("yyyyMMddHHmmss", cultureInfoPtBR) + "_XmlCompactado.zip";

            var path = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "TEMP");
            // The working folder uses the same timestamp text as the zip name, under the same TEMP
            // base.
            var folder = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "TEMP", DateTime.Now.ToString("yyyyMMddHHmmss", cultureInfoPtBR));

            try
            {
                if (string.IsNullOrEmpty(this.ParametroSistema.FTP_Endereco) == true)
                {
                    throw new ArgumentException("Endereço do FTP não definido.", "FTP_Endereco");
                }

                #region   Verificar EndereçoFTP
                string EnderecoFTP = "";
                if (!this.ParametroSistema.FTP_Endereco.ToUpper().Contains("FTP://")) { EnderecoFTP = "ftp://" + this.ParametroSistema.FTP_Endereco; } else { EnderecoFTP = this.ParametroSistema.FTP_Endereco; }
                if (EnderecoFTP.Substring(EnderecoFTP.Length - 1, 1) == "/") { EnderecoFTP = EnderecoFTP + zip; } else { EnderecoFTP = EnderecoFTP + "/" + zip; }
                #endregion

                Arquivo.CreateFolder(folder);

                #region Gerar arquivo .zip dos XML que iram para a transmisssão.
                // Any older file with the same name in the folder is deleted first, so each XML is
                // written fresh before zipping.
                foreach (var itemFile in xmldist)
                {
                    Arquivo.ExcluirArquivo(Path.Combine(folder, itemFile.nomeArquivoXml));
                    Arquivo.GravarArquivo(folder, itemFile.nomeArquivoXml, itemFile.conteudoarquivo);                    
                }

                // The zip is created in TEMP itself, beside the working folder, so deleting the
                // folder later does not remove it.
                Arquivo.CompactarZip(Path.Combine(path, zip), folder);
                #endregion

                // Waits TempoCompactacaoArquivo seconds after zipping before the file is opened
                // and read.
                System.Threading.Thread.Sleep(new TimeSpan(0, 0, this.ParametroSistema.TempoCompactacaoArquivo));
                #region Preenchendo Binario
                // The whole zip is read into one array sized to the file length, which becomes the
                // upload body and sets ContentLength.
                FileStream objfilestream = File.OpenRead(Path.Combine(path, zip));
                byte[] binData = new byte[objfilestream.Length];
                objfilestream.Read(binData, 0, binData.Length);
                #endregion

                #region Transferência FTP
                FtpWebRequest reqFTP = (FtpWebRequest)FtpWebRequest.Create(new Uri(EnderecoFTP));
                // An empty user sends no credentials; otherwise FTP_Usuario and FTP_Senha are
                // used.
                if (string.IsNullOrEmpty(this.ParametroSistema.FTP_Usuario) == true)
                {
                    reqFTP.Credentials = null;
                }
                else
                {
                    reqFTP.Credentials = new NetworkCredential(this.ParametroSistema.FTP_Usuario, this.ParametroSistema.FTP_Senha);
                }
                reqFTP.KeepAlive = false;
                reqFTP.Method = WebRequestMethods.Ftp.UploadFile;
                reqFTP.UseBinary = true;
                reqFTP.ContentLength = binData.Length;
                Stream ftpStream = reqFTP.GetRequestStream();                
                ftpStream.Write(binData, 0, binData.Length);
                ftpStream.Close();
                objfilestream.Close();
                #endregion

                System.Threading.Thread.Sleep(new TimeSpan(0, 0, this.ParametroSistema.TempoCompactacaoArquivo));
                // After the upload, each batch row is read again by sequenciaFila and its FTP
                // channel marked as sent through the XML branch of MarcarItemFilaGerado.
                using (var repositorioFilaXmlDistribuicao = new filaxmldistribuicaoRepositorio(pTransacao.getContext()))
                {
                    foreach (var itemRetorno in xmldist)
                    {
                        var obj = repositorioFilaXmlDistribuicao.Find(itemRetorno.sequenciaFila);
                        this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_FTP, false, null, obj, true, false, pTransacao, plog);
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".EnviarFTP"
                    , ex: ex, pGravarEvento: true
                    , pEventoWindowsLog: EventoWindowsLog
                    , pEventoWindowsFonte: EventoWindowsFonte);

                string sMensagemException = ex.Message == null ? "" : ex.Message;
                string sInnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string sStackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                string erroMensagem = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", sMensagemException, sInnerException, sStackTrace);

                // On any failure the whole batch is marked as FTP error with the same text, since
                // the zip is uploaded as one unit.
                using (var repositorioFilaXmlDistribuicao = new filaxmldistribuicaoRepositorio(pTransacao.getContext()))
                {
                    foreach (var itemRetorno in xmldist)
                    {
                        var obj = repositorioFilaXmlDistribuicao.Find(itemRetorno.sequenciaFila);
                        this.MarcarItemFilaGerado(enumAcaoEnvio.Envio_FTP, true, erroMensagem, obj, true, false, pTransacao, plog);
                    }
                }
            }
            finally
            {
                #region Excluindo pasta temporária com os arquivos.
                // Cleanup has its own try so a locked file is only logged and does not replace the
                // result already recorded for the batch.
                try
                {
                    if (Directory.Exists(folder))
                    {
                        foreach (var s in Directory.GetFiles(folder, "*.*"))
                        {
                            Arquivo.ExcluirArquivo(s);
                        }
                        Directory.Delete(folder);
                    }
                    if (this.ParametroSistema.FTP_ManterZIPPastaTemporaria == false)
                    {
                        Arquivo.ExcluirArquivo(Path.Combine(path, zip));
                    }
                }
                catch (Exception exFinally)
                {
                    plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, this.ToString() + ".EnviarFTP"
                                   , ex: exFinally, pGravarEvento: true
                                   , pEventoWindowsLog: EventoWindowsLog
                                   , pEventoWindowsFonte: EventoWindowsFonte);
                }
                #endregion
            }
            return; 
        }

        /// <summary>
        /// Writes the outcome of one channel to a queue row. The XML flag updates the directory or
        /// FTP channel and derives the overall situacao; the PDF flag updates situacaopdf. Channels
        /// already sent are left alone, and rows whose situacao and situacaopdf are both final may
        /// be deleted when ExcluirItemFilaAposProcessado is on.
        /// </summary>
        private void MarcarItemFilaGerado(enumAcaoEnvio pAcao, bool pErro, string pMensagem, Repositorio.Entidades.Repositorios.filaxmldistribuicao pRegistro, bool pAtualizarSituacaoXMLGerado
                                          , bool pAtualizarSituacaoPDFGerado, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            using (var repositorioFilaXmlDistribuicao = new filaxmldistribuicaoRepositorio(pTransacao.getContext()))
            {
                var obj = repositorioFilaXmlDistribuicao.Find(pRegistro.sequencia);
                // A directory channel already marked as sent is not changed again by an XML
                // update, so a later error cannot overwrite a success.
                if (pAcao == enumAcaoEnvio.Envio_Diretorio && pAtualizarSituacaoXMLGerado && obj.situacaoenviodiretorio == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.EnviadoSucesso)
                {
                    return;
                }
                // An FTP channel already marked as sent is never changed, whichever flag is
                // passed.
                if (pAcao == enumAcaoEnvio.Envio_FTP && obj.situacaoenvioftp == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.EnviadoSucesso)
                {
                    return;
                }

                if (pAtualizarSituacaoXMLGerado == true)
                {
                    if (pErro == true)
                    {
                        if (pAcao == enumAcaoEnvio.Envio_Diretorio)
                        {
                            obj.situacaoenviodiretorio = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Erro;
                        }
                        else if (pAcao == enumAcaoEnvio.Envio_FTP)
                        {
                            obj.situacaoenvioftp = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Erro;
                        }
                        // Errors store the message; success clears it so an older error text does
                        // not remain after a retry succeeds.
                        obj.mensagemretorno = pMensagem;
                    }
                    else
                    {
                        if (pAcao == enumAcaoEnvio.Envio_Diretorio)
                        {
                            obj.situacaoenviodiretorio = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.EnviadoSucesso;
                        }
                        else if (pAcao == enumAcaoEnvio.Envio_FTP)
                        {
                            obj.situacaoenvioftp = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.EnviadoSucesso;
                        }
                        obj.mensagemretorno = null;
                    }

                    // The row succeeds only when both channels are sent or disabled: directory
                    // sent with FTP disabled gives Sucesso, while directory sent with FTP still
                    // pending leaves situacao as it was.
                    var lstSituacao = new List<int>();
                    lstSituacao.Add((Int32)enumSituacaoEnvioFilaXmlDistribuicao.EnviadoSucesso);
                    lstSituacao.Add((Int32)enumSituacaoEnvioFilaXmlDistribuicao.Desabilitado);
                    if (lstSituacao.Contains(obj.situacaoenviodiretorio) == true)
                    {
                        if (lstSituacao.Contains(obj.situacaoenvioftp) == true)
                        {
                            obj.situacao = (Int32)enumSituacaoFilaXmlDistribuicao.Sucesso;
                        }
                    }

                    // Checked after the success rule, so an error on either channel always wins.
                    if (obj.situacaoenviodiretorio == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Erro || obj.situacaoenvioftp == (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Erro)
                    {
                        obj.situacao = (Int32)enumSituacaoFilaXmlDistribuicao.Erro;
                    }

                    repositorioFilaXmlDistribuicao.Atualizar(obj, new string[] { "situacao", "mensagemretorno", "situacaoenviodiretorio", "situacaoenvioftp" });
                    repositorioFilaXmlDistribuicao.SaveAll();
                }
                else if (pAtualizarSituacaoPDFGerado == true)
                {
                    // The PDF branch sets situacaopdf and the directory channel from the outcome
                    // and leaves situacao unchanged.
                    if (pErro == true)
                    {
                        obj.situacaopdf = (Int32)enumSituacaoFilaXmlDistribuicao.Erro;
                        obj.situacaoenviodiretorio = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Erro;
                        obj.mensagemretorno = pMensagem;
                    }
                    else
                    {
                        obj.situacaopdf = (Int32)enumSituacaoFilaXmlDistribuicao.Sucesso;
                        obj.situacaoenviodiretorio = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.EnviadoSucesso;
                        obj.mensagemretorno = null;
                    }
                    obj.situacaoenvioftp = (Int32)enumSituacaoEnvioFilaXmlDistribuicao.Desabilitado;
                    repositorioFilaXmlDistribuicao.Atualizar(obj, new string[] { "situacaopdf", "mensagemretorno" });
                    repositorioFilaXmlDistribuicao.SaveAll();
                }

                // Deletion needs both situacao and situacaopdf in Sucesso or Forcado; a row whose
                // PDF is still pending, for example, is kept.
                if (this.ParametroSistema.ExcluirItemFilaAposProcessado == true)
                {
                    var lstExclusao = new List<int>();
                    lstExclusao.Add((Int32)enumSituacaoFilaXmlDistribuicao.Sucesso);
                    lstExclusao.Add((Int32)enumSituacaoFilaXmlDistribuicao.Forcado);
                    if (lstExclusao.Contains(obj.situacao) == true)
                    {
                        if (lstExclusao.Contains(obj.situacaopdf) == true)
                        {
                            repositorioFilaXmlDistribuicao.Excluir(x => x.sequencia == pRegistro.sequencia);
                            repositorioFilaXmlDistribuicao.SaveAll();
                        }
                    }                    
                }
                
            }
        }
        #endregion

        /// <summary>
        /// Converts a minute count into a TimeSpan; 5 gives 00:05:00. If construction throws, the
        /// error goes to the event log and a zero span is returned, which makes Thread.Sleep return
        /// at once.
        /// </summary>
        private TimeSpan BuscaTempoPadrao(int TempoMinuto)
        {
            TimeSpan tempo = new TimeSpan();
            try
            {
                // A negative minute count gives a negative span; Thread.Sleep rejects it, and the
                // exception ends the calling worker through that worker's catch.
                tempo = new TimeSpan(0, TempoMinuto, 0);
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }

            return tempo;
        }

        /// <summary>
        /// Drops finished threads from ControleExecucaoThread, walking a copy so the list can be
        /// changed during the loop. Live threads are never joined or removed here.
        /// </summary>
        private void RemoveThreadLista(Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {

                List<ControleEmissao> lstThreads = ControleExecucaoThread.ToList();
                foreach (var item in lstThreads)
                {
                    if (!item.thrd.IsAlive)
                    {
                        // plog is used without a null check, so a log created with an error in
                        // ExecutarProcedimento makes this throw, and then the catch below throws
                        // too.
                        plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThread", "REMOVIDO", item.processo + " " + item.controle);
                        ControleExecucaoThread.Remove(item);
                    }                      
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(Services.Maintenance.Enums.enuTipoLog.Error, "ControleExecucaoThread",
                                ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Registry of the top-level workers; in this class only ExecutarProcedimento and
        /// RemoveThreadLista read or change it.
        /// </summary>
        private List<ControleEmissao> ControleExecucaoThread = new List<ControleEmissao>();
        /// <summary>
        /// Registry of SAC child threads; only the SAC worker, through ExecutarProcedimentoSAC and
        /// RemoveThreadListaSAC, reads or changes it.
        /// </summary>
        private List<ControleEmissao> ControleExecucaoThreadSAC = new List<ControleEmissao>();
        /// <summary>
        /// Public stop signal for the SAC worker; setting it to false ends the SAC loop and makes
        /// RemoveThreadListaSAC join the child threads still running.
        /// </summary>
        public Boolean bNonStop = true;

        public CopiaXmlDistribuicao()
        {
        }

        #region enumAcaoEnvio
        /// <summary>
        /// Selects the channel MarcarItemFilaGerado updates: directory copy or FTP upload.
        /// </summary>
        public enum enumAcaoEnvio
        {
            Envio_Diretorio = 0x1,
            Envio_FTP = 0x2
        }
        #endregion

        #region ControleEmissao
        /// <summary>
        /// One registry entry: processo names the kind of work, controle is the key that blocks
        /// duplicates, dtexecucao is the start time and thrd is the thread tested with IsAlive.
        /// </summary>
        private class ControleEmissao
        {
            public string processo { get; set; }
            public string controle { get; set; }
            public DateTime dtexecucao { get; set; }
            public Thread thrd { get; set; }
        }
        #endregion

        #region RetornoXml
        /// <summary>
        /// Result of one XML fetch. sucesso and mensagem report the outcome, nomeArquivoXml and
        /// conteudoarquivo hold the file to write or zip, and sequenciaFila points back to the
        /// queue row so EnviarFTP can mark it after upload.
        /// </summary>
        private class RetornoXml
        {
            public Boolean sucesso { get; set; }
            public string mensagem { get; set; }
            public Int32 tipo { get; set; }
            public Int32 tipodocumento { get; set; }
            public string chaveacesso { get; set; }
            public string nomeArquivoXml { get; set; }            
            public string conteudoarquivo { get; set; }
            public Int64 sequenciaFila { get; set; }
        }
        #endregion

    }
    #endregion
}
