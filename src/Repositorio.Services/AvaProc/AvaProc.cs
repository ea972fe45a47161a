/*
 * Runs a periodic e-mail and PDF job over electronic fiscal documents. Each call to
 * ExecutarProcedimento refreshes the shared ParametroSistema settings, drops finished worker
 * threads from ControleExecucaoThread, and starts any missing worker: the e-mail queue, the
 * contracted-redispatch e-mail queue, and, when a PDF storage flag is on, the PDF copy job. Each
 * worker loops by opening a Transacao and its own LogIncluir for one pass, then sleeping for
 * TempoPadraoProcessamento minutes. A pass reads pending rows from database queue functions and,
 * per document, either records an e-mail with XML/PDF attachments or stores a PDF in
 * arquivobinario. It then sets the document's status column to 2 so the send is recorded.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Entidades;
using Repositorio.Entidades.Repositorios;
using System.Security.Authentication;
using System.Web.Script.Serialization;
using Repositorio.Util;
using System.Text.RegularExpressions;
using Repositorio.DAL.Funcoes;
using Repositorio.Entidades.Funcoes;
using Repositorio.Services.WS.AvaWebRPT;
using System.Text;
using System.Web;
using System.Data.Entity;

namespace Repositorio.Services.AvaProc
{
    public partial class AvaProc
    {
        /// <summary>
        /// Log name and source passed to every LogIncluir and to the Windows Event Log fallback, so
        /// entries from the tick and all worker threads are filed together.
        /// </summary>
        private static string EventoWindowsLog = "AvaProc";
        private static string EventoWindowsFonte = "ServicoGerarFilaEmail";

        /// <summary>
        /// Registry of the workers this instance started, one entry per processo/controle pair.
        /// ExecutarProcedimento reads and changes it on the calling thread only. Workers never
        /// touch it, so no locking is used here.
        /// </summary>
        private List<ControleEmissao> ControleExecucaoThread = new List<ControleEmissao>();
        /// <summary>
        /// Holds EDIWS_RaizUrl with a trailing slash added when it lacks one; it is refreshed on
        /// each tick.
        /// </summary>
        private string cUrlWebService;

        /// <summary>
        /// One registry entry. processo and controle carry the same key string, dtexecucao is the
        /// start time, and thrd is the live Thread whose IsAlive flag decides when the entry is
        /// removed.
        /// </summary>
        private class ControleEmissao
        {
            public string processo { get; set; }
            public string controle { get; set; }
            public DateTime dtexecucao { get; set; }
            public Thread thrd { get; set; }
        }
        
        /// <summary>
        /// Settings shared by the tick and every worker thread. It is created on the first tick and
        /// reloaded in place later, so workers see reloaded values on their next pass.
        /// </summary>
        public Repositorio.Services.Maintenance.AvaProc ParametroSistema;
        /// <summary>
        /// Time of the last load or reload of ParametroSistema, compared against
        /// TempoPadraoParametrosRecarregar minutes to decide when to reload.
        /// </summary>
        private DateTime dtHoraCarregamentoParametro;

        /// <summary>
        /// Meant to be called repeatedly by a host loop. It does not block: heavy work runs on the
        /// threads it starts. Calling it again while a worker is alive starts no duplicate, because
        /// the registry is checked by key first.
        /// </summary>
        public void ExecutarProcedimento()
        {
            try
            {
                // This transaction exists only for the parameter load and the service heartbeat.
                // Workers open their own transactions, so nothing here is shared with them.
                using (Transacao pTransacao = new Transacao())
                {
                    LogIncluir plog = null;
                    try
                    {
                        // The logger is bound to this transaction's context, and SetProcedureLog
                        // hands its GravaLog to the transaction. The same plog is then used for
                        // the registry debug entries below.
                        plog = new LogIncluir(enuCodigoServico.AvaProc, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        pTransacao.SetProcedureLog(plog.GravaLog);

                        // A null ParametroSistema means this is the first tick, so the settings
                        // object is built from the database. Otherwise it is reloaded only when
                        // the interval has passed.
                        if (ParametroSistema == null)
                        {
                            ParametroSistema = new Repositorio.Services.Maintenance.AvaProc(EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                            dtHoraCarregamentoParametro = DateTime.Now;
                        }
                        else
                        {
                            var ptBR = new System.Globalization.CultureInfo("pt-BR");
                            // Reload check. Example: TempoPadraoParametrosRecarregar = 15 and the
                            // last load at 10:00. A tick at 10:14 (a difference of 14 minutes)
                            // keeps the settings, and a tick at 10:15 reloads them and moves the
                            // timestamp to 10:15.
                            if (DateTime.Now - dtHoraCarregamentoParametro >= (new TimeSpan(0, ParametroSistema.TempoPadraoParametrosRecarregar, 0)))
                            {
                                ParametroSistema.CarregarParametros(pTransacao.getContext());
                                dtHoraCarregamentoParametro = DateTime.Now;
                            }
                        }

                        // Records that the service with ParametroSistema.CodigoServico ran now,
                        // through a database function, on every tick that loads parameters without
                        // error.
                        new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(pTransacao.getContext()).Executar(ParametroSistema.CodigoServico);

                        cUrlWebService = ParametroSistema.EDIWS_RaizUrl;
                        // Adds a missing trailing slash. For example, a root ending in "/ws"
                        // becomes ".../ws/", and one already ending in "/" is left as is. A null
                        // or empty root makes this line throw, which the catch below logs before
                        // the thread checks run.
                        if (cUrlWebService.Substring(cUrlWebService.Length - 1, 1) != "/")
                        {
                            cUrlWebService += "/";
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure while loading parameters or updating the heartbeat is logged,
                        // and the tick goes on to manage threads with whatever ParametroSistema
                        // already holds.
                        plog.GravarLog(enuTipoLog.Error, ToString() + ".ExecutarProcedimento_ErroCarregarParametros", e, true, EventoWindowsLog, EventoWindowsFonte);
                    }

                    // Pruning happens before the checks so that a worker that has ended since the
                    // last tick is started again on this same tick.
                    RemoveThreadLista(plog);

                    // Starts the main e-mail queue worker when no entry with key FILAENVIOEMAIL is
                    // registered. The thread is started before it is added, so a failed Start
                    // leaves no entry behind.
                    if (ControleExecucaoThread.Where(x => x.processo == "FILAENVIOEMAIL" && x.controle == "FILAENVIOEMAIL").FirstOrDefault() == null)
                    {
                        var obj = new ControleEmissao();
                        obj.processo = "FILAENVIOEMAIL";
                        obj.controle = "FILAENVIOEMAIL";
                        obj.dtexecucao = DateTime.Now;
                        // The four zeros are passed as grupo, empresa, filial and unidade. In the
                        // redispatch worker, zero means no filter on that column.
                        obj.thrd = new Thread(() =>
                        {
                            this.ThreadEmail(0, 0, 0, 0);
                        });
                        obj.thrd.Start();
                        ControleExecucaoThread.Add(obj);

                        // A debug entry marks each start; RemoveThreadLista writes the matching
                        // REMOVIDO entry when the thread ends.
                        plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", obj.processo, obj.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                    }

                    // Starts the contracted-redispatch e-mail worker under its own key, with the
                    // same check-start-register order as the queue worker above.
                    if (ControleExecucaoThread.Where(x => x.processo == "FILAENVIOEMAILREDESPACHOCONTRATADO" && x.controle == "FILAENVIOEMAILREDESPACHOCONTRATADO").FirstOrDefault() == null)
                    {
                        var obj = new ControleEmissao();
                        obj.processo = "FILAENVIOEMAILREDESPACHOCONTRATADO";
                        obj.controle = "FILAENVIOEMAILREDESPACHOCONTRATADO";
                        obj.dtexecucao = DateTime.Now;
                        obj.thrd = new Thread(() =>
                        {
                            this.ThreadEmailRedespachoContratado(0, 0, 0, 0);
                        });
                        obj.thrd.Start();
                        ControleExecucaoThread.Add(obj);

                        plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", obj.processo, obj.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                    }

                    // The copy worker is started only while at least one PDF storage flag is on.
                    // The worker stops itself once all four are off, and a later tick starts it
                    // again if a flag is turned back on.
                    if (ParametroSistema.ArmazenarPDFCTe || ParametroSistema.ArmazenarPDFNFS || ParametroSistema.ArmazenarPDFNFe || ParametroSistema.ArmazenarPDFCRT)
                    {
                        if (ControleExecucaoThread.Where(x => x.processo == "COPIAPDF" && x.controle == "COPIAPDF").FirstOrDefault() == null)
                        {
                            var obj = new ControleEmissao();
                            obj.processo = "COPIAPDF";
                            obj.controle = "COPIAPDF";
                            obj.dtexecucao = DateTime.Now;
                            obj.thrd = new Thread(() =>
                            {
                                this.ThreadEmailCopia(0, 0, 0, 0);
                            });
                            obj.thrd.Start();
                            ControleExecucaoThread.Add(obj);

                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", obj.processo, obj.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // registrar exceção: por hora apenas em evento no windows
                EventoWindows.GravarEvento(AvaProc.EventoWindowsLog, AvaProc.EventoWindowsFonte, null, EventLogEntryType.Error, e);
            }
        }

        /// <summary>
        /// Converts minutes to a TimeSpan for Thread.Sleep. Example: 5 gives 00:05:00. A value too
        /// large for TimeSpan throws, the error is written to the Event Log, and the zero TimeSpan
        /// is returned, so the caller sleeps for no time at all.
        /// </summary>
        private TimeSpan BuscaTempoPadrao(int TempoMinuto)
        {
            var tsRetorno = new TimeSpan();
            try
            {
                tsRetorno = new TimeSpan(0, TempoMinuto, 0);
            }
            catch (Exception e)
            {
                var Message = e.Message == null ? "" : e.Message;
                var InnerException = e.InnerException == null ? "" : e.InnerException.ToString();
                var StackTrace = e.StackTrace == null ? "" : e.StackTrace;
                EventoWindows.GravarEvento(AvaProc.EventoWindowsLog, AvaProc.EventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", Message, InnerException, StackTrace), EventLogEntryType.Error);
            }

            return tsRetorno;
        }

        /// <summary>
        /// Removes entries whose thread is no longer alive and logs each removal. An exception
        /// while pruning is logged, and the entries not yet checked stay for the next tick.
        /// </summary>
        private void RemoveThreadLista(Repositorio.Services.Maintenance.LogIncluir plog)
        {
            try
            {
                // The loop walks a ToList copy because Remove inside a foreach over the live list
                // would invalidate the enumerator.
                foreach (ControleEmissao item in ControleExecucaoThread.ToList())
                {
                    if (item.thrd.IsAlive == false)
                    {
                        plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", item.processo, item.controle, null, null, null, null, null, null, null, null, "REMOVIDO");
                        ControleExecucaoThread.Remove(item);
                    }
                }
            }
            catch (Exception e)
            {
                plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThread", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Worker loop for PDF copies. Each pass uses a fresh Transacao and logger that are
        /// disposed before the sleep. The exit test reads ParametroSistema after the pass, so
        /// turning all flags off ends the thread at the end of its current pass.
        /// </summary>
        private void ThreadEmailCopia(int pGrupo, int pEmpresa, int pFilial, int pUnidade)
        {
            try
            {
                while (true)
                {
                    using (Transacao pTransacao = new Transacao())
                    {
                        var plog = new LogIncluir(enuCodigoServico.AvaProc, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        pTransacao.SetProcedureLog(plog.GravaLog);

                        ProcessarEmailCopia(pGrupo, pEmpresa, pFilial, pUnidade, pTransacao, plog);
                    }

                    // This is the only exit besides an escaping exception. It needs all four
                    // ArmazenarPDF flags to be false at this moment.
                    if (ParametroSistema.ArmazenarPDFCTe == false &&
                        ParametroSistema.ArmazenarPDFNFS == false &&
                        ParametroSistema.ArmazenarPDFNFe == false &&
                        ParametroSistema.ArmazenarPDFCRT == false)
                        break;
                    // The pause between passes uses TempoPadraoProcessamento as read now, so a
                    // reload changes the interval from the next sleep onward.
                    Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento));
                }
            }
            catch (Exception e)
            {
                // registrar exceção: por hora apenas em evento no windows
                EventoWindows.GravarEvento(AvaProc.EventoWindowsLog, AvaProc.EventoWindowsFonte, null, EventLogEntryType.Error, e);
            }
        }

        /// <summary>
        /// One copy pass. It runs CopiaPDF for each document type whose storage flag is on, all
        /// from the same start date. An exception from any type is logged, and the remaining types
        /// are skipped for this pass.
        /// </summary>
        public void ProcessarEmailCopia(int pGrupo, int pEmpresa, int pFilial, int pUnidade, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // The search window starts at midnight a number of days back. Example:
                // DiaAnteriorGerarFila = 3 run on the 10th gives the 7th at 00:00.
                var dataIniPesquisa = DateTime.Today.AddDays(-ParametroSistema.DiaAnteriorGerarFila);
                var listaTipoDocumento = new List<int>() { 
                    (int)DocumentoEletronicoTipo.CTe, 
                    (int)DocumentoEletronicoTipo.NFSe, 
                    (int)DocumentoEletronicoTipo.NFe, 
                    (int)DocumentoEletronicoTipo.CRT
                };

                // The types are checked in the order CTe, NFSe, NFe, CRT. Each type whose
                // ArmazenarPDF flag is false is skipped with continue.
                foreach (var td in listaTipoDocumento)
                {
                    if (!ParametroSistema.ArmazenarPDFCTe && td == (int)DocumentoEletronicoTipo.CTe)
                        continue;
                    if (!ParametroSistema.ArmazenarPDFNFS && td == (int)DocumentoEletronicoTipo.NFSe)
                        continue;
                    if (!ParametroSistema.ArmazenarPDFNFe && td == (int)DocumentoEletronicoTipo.NFe)
                        continue;
                    if (!ParametroSistema.ArmazenarPDFCRT && td == (int)DocumentoEletronicoTipo.CRT)
                        continue;

                    CopiaPDF(td, dataIniPesquisa, pTransacao, plog);
                }
            }
            catch (Exception e)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ExecutarProcedimento_CopiaPDF", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Reads up to QuantidadeRegistroConsultaDocumento queue rows for one type with finalidade
        /// CopiaPDF, then groups them by grupo, empresa, filial and unidade. Each group has its own
        /// try, so a failing unit is logged and the other units still go ahead.
        /// </summary>
        public void CopiaPDF(int pTipoDocumento, DateTime pDataInicial, Transacao pTransacao, LogIncluir plog)
        {
            // ToList runs the query once before grouping, so the grouping happens in memory and
            // not in SQL.
            foreach (var g in new fnc_avaproc_filaemailFuncao(pTransacao.getContext()).Executar(pTipoDocumento, pDataInicial, (int)DocumentoEletronicoEmailTipoMensagem.CopiaPDF, ParametroSistema.QuantidadeRegistroConsultaDocumento)
                .ToList()
                .GroupBy(x => new { x.Grupo, x.Empresa, x.Filial, x.Unidade })
                .Select(y => new { y.Key.Grupo, y.Key.Empresa, y.Key.Filial, y.Key.Unidade, listDoc = y }))
            {
                try
                {
                    // Unit parameters are looked up once per group, keyed by the unit and the
                    // document type, and shared by every document in that group.
                    var objUnidadeParametro = new unidade_parametroRepositorio(pTransacao.getContext()).Find(g.Grupo, g.Empresa, g.Filial, g.Unidade, pTipoDocumento);

                    // A unit without parameters for this type is logged as a warning and its
                    // documents are skipped for this pass.
                    if (objUnidadeParametro == null)
                    {
                        var cMsg = string.Format("Não foi definido os parâmetros da unidade do tipo de documento {0} para a GEFU: {1}.{2}.{3}.{4} ", pTipoDocumento, g.Grupo, g.Empresa, g.Filial, g.Unidade);
                        plog.GravarLog(enuTipoLog.Warning, ToString() + ".CopiaPDF", cMsg);
                        continue;
                    }

                    // Each document is handled on its own; GravarCopiaPDF catches its own errors,
                    // so one bad document does not stop the rest of the group.
                    foreach (var Documento in g.listDoc)
                        GravarCopiaPDF(Documento, objUnidadeParametro, pTransacao, plog);
                }
                catch (Exception e)
                {
                    plog.GravarLog(enuTipoLog.Error, ToString() + ".processarFilaDocumento", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
                }
            }
        }

        /// <summary>
        /// Builds the PDF outside any transaction, then, in one transaction, stores the file and
        /// sets the source row's situacaocopiapdf to 2. If PDF generation throws or yields null,
        /// nothing is written and no status changes.
        /// </summary>
        private void GravarCopiaPDF(fnc_avaproc_filaemail pDoc, unidade_parametro pUnidadeParametro, Transacao pTransacao, LogIncluir plog)
        {
            logemailenviado_anexo anexoPDFLogAnexo1 = null;

            try
            {
                String cMensagem;
                // The PDF is requested with finalidade EmissaoXmlPdf rather than CopiaPDF, and
                // with the DrateVioCaminhoSistema and AvaWebRPT_Url settings. cMensagem is
                // received but not read afterwards.
                anexoPDFLogAnexo1 = GerarPDF(pDoc, (int)DocumentoEletronicoEmailTipoMensagem.EmissaoXmlPdf, pUnidadeParametro, ParametroSistema.DrateVioCaminhoSistema,
                                                ParametroSistema.AvaWebRPT_Url, out cMensagem, pTransacao, plog, null);
            }
            catch (Exception e)
            {
                // Avalia a exceção ocorrida durante a emissão da cópia do PDF
                plog.GravarLog(enuTipoLog.Error, ToString() + ".GravarCopiaPDF", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }

            // Only a generated attachment opens the transaction. Commit or Rollback below always
            // pairs with this Begin.
            if (anexoPDFLogAnexo1 != null)
            {
                pTransacao.Begin();
                try
                {
                    // Storage in arquivobinario covers every type except an NFSe whose
                    // EmissaoEletronica equals Eletronica. That NFSe case only gets its status
                    // update below.
                    if (pDoc.tipodocumento != (int)DocumentoEletronicoTipo.NFSe ||
                        (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.NFSe && pDoc.EmissaoEletronica != (int)DocumentoEletronicoTipoEmissao.Eletronica))
                    {
                        // The stored file is tagged as XML type by default and as PDFNFSE for an
                        // NFSe issued as Fisica. The content stored is still the PDF and the
                        // extension is always "pdf".
                        int tipoArquivo = (int)TipoArquivo.XML;
                        if (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.NFSe && pDoc.EmissaoEletronica == (int)DocumentoEletronicoTipoEmissao.Fisica)
                        {
                            tipoArquivo = (int)TipoArquivo.PDFNFSE;
                        }

                        var objArquivoBinarioRepositorio = new arquivobinarioRepositorio(pTransacao.getContext());
                        // Any file already stored for the same document key and file type is
                        // deleted first, so each document keeps a single stored copy per file
                        // type.
                        if (objArquivoBinarioRepositorio.Get(x => x.grupo == pDoc.Grupo &&
                                                                x.empresa == pDoc.Empresa &&
                                                                x.filial == pDoc.Filial &&
                                                                x.unidade == pDoc.Unidade &&
                                                                x.diferenciadornumero == pDoc.DiferenciadorNumero &&
                                                                x.serie == pDoc.Serie &&
                                                                x.numerosequencia == pDoc.NumeroSequencia &&
                                                                x.tipodocumento == pDoc.tipodocumento &&
                                                                x.tipoarquivo == tipoArquivo).FirstOrDefault() != null)
                        {
                            objArquivoBinarioRepositorio.Excluir(x => x.grupo == pDoc.Grupo &&
                                                                x.empresa == pDoc.Empresa &&
                                                                x.filial == pDoc.Filial &&
                                                                x.unidade == pDoc.Unidade &&
                                                                x.diferenciadornumero == pDoc.DiferenciadorNumero &&
                                                                x.serie == pDoc.Serie &&
                                                                x.numerosequencia == pDoc.NumeroSequencia &&
                                                                x.tipodocumento == pDoc.tipodocumento &&
                                                                x.tipoarquivo == tipoArquivo);
                        }

                        arquivobinario Arquivo = new arquivobinario();
                        // The id comes from the database sequence arquivo.arquivobinario_id, read
                        // inside the same transaction as the insert.
                        Arquivo.id = new fnc_sequenceFuncao(pTransacao.getContext()).Executar("arquivo.arquivobinario_id");
                        Arquivo.tipodocumento = pDoc.tipodocumento;
                        Arquivo.grupo = pDoc.Grupo;
                        Arquivo.empresa = pDoc.Empresa;
                        Arquivo.filial = pDoc.Filial;
                        Arquivo.unidade = pDoc.Unidade;
                        Arquivo.diferenciadornumero = pDoc.DiferenciadorNumero;
                        Arquivo.serie = pDoc.Serie;
                        Arquivo.numerosequencia = pDoc.NumeroSequencia;
                        Arquivo.cnpjcpfcodigoemissor = pDoc.CnpjCpfCodigoEmissor;
                        Arquivo.dtemissao = pDoc.dtemissao;
                        Arquivo.dtinc = DateTime.Now;
                        Arquivo.nomearquivo = anexoPDFLogAnexo1.nomearquivo;
                        Arquivo.extensao = "pdf";
                        // tamanho is the byte count of the generated content, taken from the same
                        // array that is stored.
                        Arquivo.tamanho = anexoPDFLogAnexo1.conteudoarquivo.Length;
                        Arquivo.conteudoarquivo = anexoPDFLogAnexo1.conteudoarquivo;
                        Arquivo.tipoarquivo = tipoArquivo;
                        objArquivoBinarioRepositorio.Adicionar(Arquivo);
                        objArquivoBinarioRepositorio.SaveAll();
                    }

                    // The status row is chosen by type: notafiscalservico for NFSe, crt for CRT,
                    // and documentoeletronicolote_documento for the rest. A missing row is skipped
                    // and the file insert still commits.
                    if (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.NFSe)
                    {
                        var objNotaFiscalServicoRepositorio = new notafiscalservicoRepositorio(pTransacao.getContext());
                        var objNotaFiscalServicoBase = objNotaFiscalServicoRepositorio.Find(pDoc.Grupo, pDoc.Empresa, pDoc.Filial, pDoc.Unidade, pDoc.DiferenciadorNumero, pDoc.Serie, pDoc.NumeroSequencia);
                        if (objNotaFiscalServicoBase != null)
                        {
                            objNotaFiscalServicoBase.situacaocopiapdf = 2;
                            objNotaFiscalServicoRepositorio.Atualizar(objNotaFiscalServicoBase, new string[]{"situacaocopiapdf"});
                            objNotaFiscalServicoRepositorio.SaveAll();
                        }
                    }
                    else if (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.CRT)
                    {
                        var crtbaserepositorio = new crtRepositorio(pTransacao.getContext());
                        var objCrt = crtbaserepositorio.Find(pDoc.Grupo, pDoc.Empresa, pDoc.Filial, pDoc.Unidade, pDoc.DiferenciadorNumero, pDoc.NumeroSequencia);
                        if (objCrt != null)
                        {
                            objCrt.situacaocopiapdf = 2;
                            crtbaserepositorio.Atualizar(objCrt, new string[] { "situacaocopiapdf" });
                            crtbaserepositorio.SaveAll();
                        }
                    }
                    else//CTe e NFe estão salvando na mesma tabela
                    {
                        // This table is keyed by grupo, empresa, UfEmissor, type, lot number and
                        // document sequence within the lot, not by the filial/unidade/numero key
                        // used above.
                        var ObjDocumentoEletronicoLoteDocumentoRepositorio = new documentoeletronicolote_documentoRepositorio(pTransacao.getContext());
                        var objDELDBase = ObjDocumentoEletronicoLoteDocumentoRepositorio.Find(pDoc.Grupo, pDoc.Empresa, pDoc.UfEmissor, pDoc.tipodocumento, pDoc.NumeroLote, pDoc.SequenciaDocumentoLote);
                        if (objDELDBase != null)
                        {
                            objDELDBase.situacaocopiapdf = 2;
                            ObjDocumentoEletronicoLoteDocumentoRepositorio.Atualizar(objDELDBase, new string[] { "situacaocopiapdf" });
                            ObjDocumentoEletronicoLoteDocumentoRepositorio.SaveAll();
                        }
                    }

                    // Commit makes the file replacement and the status change visible together.
                    pTransacao.Commit();
                }
                catch (Exception e)
                {
                    // Any failure inside the transaction rolls back both the file and the status
                    // change, so the document can be copied again on a later pass.
                    pTransacao.Rollback();
                    plog.GravarLog(enuTipoLog.Error, ToString() + ".GravarCopiaPDF", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
                }
            }
        }

        /// <summary>
        /// Worker loop for the main e-mail queue. It has no exit condition. Only an exception
        /// escaping the loop, such as from creating the logger or sleeping, ends the thread, which
        /// the next tick then prunes and restarts.
        /// </summary>
        private void ThreadEmail(int pGrupo, int pEmpresa, int pFilial, int pUnidade)
        {
            try
            {
                while (true)
                {
                    using (Transacao pTransacao = new Transacao())
                    {
                        var plog = new LogIncluir(enuCodigoServico.AvaProc, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        pTransacao.SetProcedureLog(plog.GravaLog);

                        ProcessarEmail(pGrupo, pEmpresa, pFilial, pUnidade, pTransacao, plog);
                    }
                    // The sleep follows disposal of the pass's transaction, so no connection is
                    // held while waiting.
                    Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento));
                }
            }
            catch (Exception e)
            {
                // registrar exceção: por hora apenas em evento no windows
                EventoWindows.GravarEvento(AvaProc.EventoWindowsLog, AvaProc.EventoWindowsFonte, null, EventLogEntryType.Error, e);
            }
        }

        /// <summary>
        /// One e-mail pass. It walks five document types in a fixed order and, for each, the five
        /// finalidades, using a start date DiaAnteriorGerarFila days back. An exception that
        /// escapes a type stops the pass and is logged.
        /// </summary>
        public void ProcessarEmail(int pGrupo, int pEmpresa, int pFilial, int pUnidade, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                var dataIniPesquisa = DateTime.Today.AddDays(-ParametroSistema.DiaAnteriorGerarFila);
                // The processing order is CTe, NFSe, NFe, MDFe, CCe. CRT is not in this list, so
                // the e-mail queue never asks for CRT rows.
                var listaTipoDocumento = new List<int>() { 
                    (int)DocumentoEletronicoTipo.CTe, 
                    (int)DocumentoEletronicoTipo.NFSe, 
                    (int)DocumentoEletronicoTipo.NFe,
                    (int)DocumentoEletronicoTipo.MDFe,
                    (int)DocumentoEletronicoTipo.CCe
                };
                // The queue function is called with each of these finalidades in turn.
                // processarFilaDocumento drops the pairs that do not apply to the type.
                var listaFinalidade = new List<int>() { 
                    (int)DocumentoEletronicoEmailTipoMensagem.EmissaoXmlPdf,
                    (int)DocumentoEletronicoEmailTipoMensagem.Cancelamento,
                    (int)DocumentoEletronicoEmailTipoMensagem.RetornoAutomatico,
                    (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlCliente,
                    (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlPdfCliente
                };

                // One call per type; each reads its own rows and keeps its own template between
                // finalidades.
                foreach (var td in listaTipoDocumento)
                    processarFilaDocumento(td, dataIniPesquisa, listaFinalidade, pTransacao, plog);
            }
            catch (Exception e)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ExecutarProcedimento_EnvioEmail", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Core of the e-mail queue. For each applicable finalidade it reads queue rows, builds the
        /// HTML template, groups rows by unit, and resolves the return address and the XML/PDF
        /// flags. It then hands each document to processarItemFilaDocumento. Each unit group has
        /// its own try.
        /// </summary>
        private void processarFilaDocumento(int pTipoDocumento, DateTime pDataInicial, List<int> pListaFinalidade, Transacao pTransacao, LogIncluir plog)
        {
            // The template is declared once and replaced only for the five listed types, so it
            // carries over between finalidades for the same type.
            var templateHtml = default(TemplateHTML);
            string cMsg = "";

            #region loop em memória - 1. Documento e 2. Finalidade e-mail

            foreach (int finalidade in pListaFinalidade)
            {
                // Pairs that are skipped: Cancelamento for CCe, and both client-copy finalidades
                // for any type other than CTe. Example: for NFe, only EmissaoXmlPdf, Cancelamento
                // and RetornoAutomatico are queried.
                if (finalidade == (int)DocumentoEletronicoEmailTipoMensagem.Cancelamento && pTipoDocumento == (int)DocumentoEletronicoTipo.CCe)
                    continue;
                if (finalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlCliente && pTipoDocumento != (int)DocumentoEletronicoTipo.CTe)
                    continue;
                if (finalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlPdfCliente && pTipoDocumento != (int)DocumentoEletronicoTipo.CTe)
                    continue;

                // Rows are limited to QuantidadeRegistroConsultaDocumento and loaded with ToList
                // before grouping by type, so the grouping runs in memory.
                foreach (var g in new fnc_avaproc_filaemailFuncao(pTransacao.getContext()).Executar(pTipoDocumento, pDataInicial, finalidade, ParametroSistema.QuantidadeRegistroConsultaDocumento)
                    .ToList()
                    .GroupBy(x => new { x.tipodocumento })
                    .Select(y => new { TipoDocumento = y.Key.tipodocumento, listDoc = y }))
                {
                    if (g.TipoDocumento == (int)DocumentoEletronicoTipo.CTe ||
                        g.TipoDocumento == (int)DocumentoEletronicoTipo.NFSe ||
                        g.TipoDocumento == (int)DocumentoEletronicoTipo.NFe ||
                        g.TipoDocumento == (int)DocumentoEletronicoTipo.CCe ||
                        g.TipoDocumento == (int)DocumentoEletronicoTipo.MDFe)
                    {
                        // A new TemplateHTML is built for every type group and finalidade, so the
                        // title and body macros match the kind of message being sent.
                        templateHtml = new TemplateHTML(g.TipoDocumento, finalidade);
                    }

                    // Rows are grouped by unit, because the return address and unit parameters are
                    // resolved once per unit.
                    foreach (var g1 in g.listDoc
                        .GroupBy(x => new { x.Grupo, x.Empresa, x.Filial, x.Unidade })
                        .Select(y => new { y.Key.Grupo, y.Key.Empresa, y.Key.Filial, y.Key.Unidade, listDoc = y }))
                    {
                        string cEmailRetorno;
                        unidade_parametro pUnidadeParametro;
                        try
                        {
                            // The return address is chosen in order: the company's
                            // emailretornodocumentoeletronico, then ParametroSistema.EmailRetorno,
                            // then the unit's nomecontaemail. The first one that is not empty
                            // wins.
                            cEmailRetorno = new empresa_configuracaoRepositorio(pTransacao.getContext()).Find(g1.Grupo, g1.Empresa).emailretornodocumentoeletronico;
                            if (string.IsNullOrEmpty(cEmailRetorno))
                                cEmailRetorno = ParametroSistema.EmailRetorno;
                            if (string.IsNullOrEmpty(cEmailRetorno))
                                cEmailRetorno = new unidadeRepositorio(pTransacao.getContext()).Find(g1.Grupo, g1.Empresa, g1.Filial, g1.Unidade).nomecontaemail;

                            // If no source gives an address, a warning is logged and the whole
                            // unit group is skipped for this finalidade.
                            if (string.IsNullOrEmpty(cEmailRetorno))
                            {
                                cMsg = string.Format("Não foi possível definir o e-mail de retorno para a GEFU: {0}.{1}.{2}.{3} ", g1.Grupo, g1.Empresa, g1.Filial, g1.Unidade);
                                plog.GravarLog(enuTipoLog.Warning, ToString() + ".processarFilaDocumento", cMsg);
                                continue;
                            }

                            // Groups with a null filial or unidade are skipped here, so the .Value
                            // reads below cannot fail on them.
                            if (g1.Filial == null || g1.Unidade == null)
                            {
                                cMsg = string.Format("Não foi possível definir a GEFU: {0}.{1}.{2}.{3} ", g1.Grupo, g1.Empresa, g1.Filial, g1.Unidade);
                                plog.GravarLog(enuTipoLog.Warning, ToString() + ".processarFilaDocumento", cMsg);
                                continue;
                            }

                            // Após optado pelo aplicativo no EDI visual, a leitura dos paramentros para envio de e-mail será a partir deste.
                            pUnidadeParametro = new unidade_parametro();
                            // The flags start as false, and ValidarUnidadeParametro sets them
                            // through out parameters.
                            bool enviarXML_Opcao = false, enviarPDF_Opcao = false;
                            // For every type but CCe, the unit parameters are loaded and checked
                            // once per group. Both client flags are passed as NaoDefinido, so only
                            // the unit's own settings decide. A group that fails the check is
                            // skipped.
                            if (g.TipoDocumento != (int)DocumentoEletronicoTipo.CCe)
                            {
                                pUnidadeParametro = new unidade_parametroRepositorio(pTransacao.getContext()).Find(g1.Grupo, g1.Empresa, g1.Filial.Value, g1.Unidade.Value, g.TipoDocumento);
                                
                                if (ValidarUnidadeParametro(pUnidadeParametro, out enviarXML_Opcao, out enviarPDF_Opcao, g.TipoDocumento, g1.Grupo, g1.Empresa, g1.Filial.Value, g1.Unidade.Value, 
                                    (int)ValidacaoUnidadeParametro.NaoDefinido, (int)ValidacaoUnidadeParametro.NaoDefinido, pTransacao, plog) == false)
                                {
                                    continue;
                                }
                            }

                            // Each document below may run ValidarUnidadeParametro again and
                            // overwrite the flags, so flags left by one document never reach the
                            // next.
                            foreach (var Documento in g1.listDoc)
                            {
                                // A CCe's parameters come from the unit under the type of its
                                // origin document (tipodocumentoCCe), so they are loaded per
                                // document.
                                if (g.TipoDocumento == (int)DocumentoEletronicoTipo.CCe)
                                {
                                    pUnidadeParametro = new unidade_parametroRepositorio(pTransacao.getContext()).Find(Documento.Grupo, Documento.Empresa, Documento.Filial, Documento.Unidade, Documento.tipodocumentoCCe);
                                }

                                // For client copies, validation uses only unit settings, and the
                                // flags are then overwritten from the document at the step below.
                                // The check here only decides whether the document is skipped.
                                if (finalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlCliente || finalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlPdfCliente)
                                {
                                    if (ValidarUnidadeParametro(pUnidadeParametro, out enviarXML_Opcao, out enviarPDF_Opcao, g.TipoDocumento, Documento.Grupo, Documento.Empresa, Documento.Filial.Value, Documento.Unidade.Value,
                                        (int)ValidacaoUnidadeParametro.NaoDefinido, (int)ValidacaoUnidadeParametro.NaoDefinido, pTransacao, plog) == false)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // For the other finalidades, the document's EnviarXML_Cliente
                                    // and EnviarPDF_Cliente replace the unit's settings unless
                                    // they equal NaoDefinido.
                                    if (ValidarUnidadeParametro(pUnidadeParametro, out enviarXML_Opcao, out enviarPDF_Opcao, g.TipoDocumento, Documento.Grupo, Documento.Empresa, Documento.Filial.Value, Documento.Unidade.Value,
                                        Documento.EnviarXML_Cliente, Documento.EnviarPDF_Cliente, pTransacao, plog) == false)
                                    {
                                        continue;
                                    }
                                }

                                #region verificar se já existe email gerado

                                // Duplicate check for MDFe only. If a record already exists today
                                // for the same document, recipient and finalidade, no new e-mail
                                // is made. The table checked is logemailenviado, or
                                // exportacaoarquivo when exportaViaAvaExportacao is set.
                                if (Documento.tipodocumento == (int)DocumentoEletronicoTipo.MDFe)
                                {
                                    if (ParametroSistema.exportaViaAvaExportacao == false)
                                    {
                                        using (var objLogEmailEnviadoRepositorio = new logemailenviadoRepositorio(pTransacao.getContext()))
                                        {
                                            // dtAtual is today's date, and
                                            // DbFunctions.TruncateTime lets the database compare
                                            // only the date part of dtinc.
                                            var dtAtual = DateTime.Now.Date;
                                            var objLogEmailEnviadoBase = objLogEmailEnviadoRepositorio.Get(x =>
                                                x.grupo == Documento.Grupo &&
                                                x.empresa == Documento.Empresa &&
                                                x.filial == Documento.Filial &&
                                                x.unidade == Documento.Unidade &&
                                                x.diferenciadornumero == Documento.DiferenciadorNumero &&
                                                x.serie == Documento.Serie &&
                                                x.numerosequencia == Documento.NumeroSequencia &&
                                                x.emailsdestinatarios == Documento.DestinatarioEmail &&
                                                x.finalidadeemail == finalidade &&
                                                DbFunctions.TruncateTime(x.dtinc) == dtAtual)
                                            .FirstOrDefault();

                                            if (objLogEmailEnviadoBase != null)
                                            {
                                                cMsg = string.Format("Já existe e-mail gerado para o destinatário: {0}, finalidade: {1}.", Documento.DestinatarioEmail, (finalidade == (int)DocumentoEletronicoEmailTipoMensagem.Cancelamento ? "Cancelamento" : "Emissão"));
                                                plog.GravarLog(enuTipoLog.Debug, ToString() + ".processarFilaDocumento", cMsg, null, g.TipoDocumento, Documento.Grupo, Documento.Empresa, Documento.Filial, Documento.Unidade, Documento.DiferenciadorNumero, Documento.Serie, (Documento.NumeroSequencia != null ? (long?)Documento.NumeroSequencia : null), null);
                                                // The duplicate is still marked as sent, so the
                                                // document gets the same status update it would get
                                                // after a real send.
                                                AtualizarEnvioDocumento(Documento, finalidade, pTransacao, plog);
                                                continue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // This is the same same-day check, done against the export
                                        // table with that table's column names.
                                        using (var exportacaoArquivoRepositorio = new exportacaoarquivoRepositorio(pTransacao.getContext()))
                                        {
                                            var dtAtual = DateTime.Now.Date;
                                            var objexportacaoArquivoBase = exportacaoArquivoRepositorio.Get(x =>
                                                x.grupo == Documento.Grupo &&
                                                x.empresa == Documento.Empresa &&
                                                x.filial == Documento.Filial &&
                                                x.unidade == Documento.Unidade &&
                                                x.diferenciadornumero == Documento.DiferenciadorNumero &&
                                                x.serie == Documento.Serie &&
                                                x.numerosequencia == Documento.NumeroSequencia &&
                                                x.emaildestinatario == Documento.DestinatarioEmail &&
                                                x.emailfinalidadeenvio == finalidade &&
                                                DbFunctions.TruncateTime(x.dtinc) == dtAtual)
                                            .FirstOrDefault();

                                            if (objexportacaoArquivoBase != null)
                                            {
                                                cMsg = string.Format("Já existe e-mail gerado para o destinatário: {0}, finalidade: {1}.", Documento.DestinatarioEmail, (finalidade == (int)DocumentoEletronicoEmailTipoMensagem.Cancelamento ? "Cancelamento" : "Emissão"));
                                                plog.GravarLog(enuTipoLog.Debug, ToString() + ".processarFilaDocumento", cMsg, null, g.TipoDocumento, Documento.Grupo, Documento.Empresa, Documento.Filial, Documento.Unidade, Documento.DiferenciadorNumero, Documento.Serie, (Documento.NumeroSequencia != null ? (long?)Documento.NumeroSequencia : null), null);
                                                AtualizarEnvioDocumento(Documento, finalidade, pTransacao, plog);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                #endregion

                                // For client copies, the flags come straight from the document:
                                // only the value 1 turns the XML or the PDF on.
                                if ((finalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlCliente) || (finalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlPdfCliente))
                                {
                                    enviarXML_Opcao = (Documento.EnviarXML_Cliente == 1);
                                    enviarPDF_Opcao = (Documento.EnviarPDF_Cliente == 1);
                                }

                                // When the PDF is sent separately (EnviarPDF_Separadamente = 1),
                                // the emission e-mail goes out without the PDF.
                                if (finalidade == (int)DocumentoEletronicoEmailTipoMensagem.EmissaoXmlPdf && Documento.EnviarPDF_Separadamente == 1)
                                    enviarPDF_Opcao = false;

                                // Cancellation e-mails carry no PDF.
                                if (finalidade == (int)DocumentoEletronicoEmailTipoMensagem.Cancelamento)
                                    enviarPDF_Opcao = false;

                                // RetornoAutomatico e-mails carry no XML, so they can only be a
                                // PDF send.
                                if (finalidade == (int)DocumentoEletronicoEmailTipoMensagem.RetornoAutomatico)
                                    enviarXML_Opcao = false;

                                // pTipoDocumento is the type being processed, and
                                // Documento.tipodocumento is read inside for the per-row checks.
                                processarItemFilaDocumento(pTipoDocumento, Documento, finalidade, pUnidadeParametro, enviarXML_Opcao, enviarPDF_Opcao, templateHtml, cEmailRetorno, pTransacao, plog);
                            }
                        }
                        catch (Exception e)
                        {
                            plog.GravarLog(enuTipoLog.Error, ToString() + ".processarFilaDocumento", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Validates one queue row, generates the attachments it asks for, and checks that the
        /// results match the request. In one transaction it then writes the e-mail, either to
        /// logemailenviado and its attachments or through exportacaoarquivo.inserirEmail, and
        /// updates the document status.
        /// </summary>
        private void processarItemFilaDocumento(int pTipoDocumento, fnc_avaproc_filaemail pDoc, int pFinalidade,
            unidade_parametro pUnidadeParametro, 
            bool pEnviarXml, bool pEnviarPDF,
            TemplateHTML pTemplateHtml, String pEmailRetorno, Transacao pTransacao, LogIncluir plog)
        {
            string cMsg = "";
            var xmlLogAnexo1 = default(logemailenviado_anexo);
            var anexoPDFLogAnexo1 = default(logemailenviado_anexo);
            var anexoPDFLogAnexoMDFE = default(logemailenviado_anexo);
            var objMDFE = default(fnc_avaproc_filaemail);
            var lEmailMDFeEnviado = true;

            #region Validar documento

            // EmailCanhoto rows skip the protocol and recipient checks below.
            if (pTipoDocumento != (int)ParRepEnviarEmail_TipoDocumento.EmailCanhoto)
            {
                // A CTe or NFe emission with NumeroProtocolo = 0 is logged as an error and not
                // sent.
                if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EmissaoXmlPdf && pDoc.NumeroProtocolo == 0 &&
                    (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.CTe || pDoc.tipodocumento == (int)DocumentoEletronicoTipo.NFe))
                {
                    cMsg = "Não foi possível obter o número de protocolo do documento! O email não será enviado.";
                    plog.GravarLog(enuTipoLog.Error, ToString() + ".processarItemFilaDocumento", cMsg, null, pTipoDocumento, pDoc.Grupo, pDoc.Empresa, pDoc.Filial, pDoc.Unidade, pDoc.DiferenciadorNumero, pDoc.Serie, (pDoc.NumeroSequencia != null ? (long?)pDoc.NumeroSequencia : null), pDoc.CnpjCpfCodigoEmissor);
                    return;
                }

                // A row with no recipient is logged at debug level and left without any status
                // change.
                if (string.IsNullOrEmpty(pDoc.DestinatarioEmail))
                {
                    cMsg = "Não foi possível obter o e-mail do destinatário.";
                    plog.GravarLog(enuTipoLog.Debug, ToString() + ".processarItemFilaDocumento", cMsg, null, pTipoDocumento, pDoc.Grupo, pDoc.Empresa, pDoc.Filial, pDoc.Unidade, pDoc.DiferenciadorNumero, pDoc.Serie, (pDoc.NumeroSequencia != null ? (long?)pDoc.NumeroSequencia : null), pDoc.CnpjCpfCodigoEmissor);
                    return;
                }
            }

            #endregion

            #region  Gerar dados do XML e PDF

            // GerarXML runs only when XML is requested, so xmlLogAnexo1 stays null otherwise. The
            // match test below relies on this.
            if (pEnviarXml)
            {
                xmlLogAnexo1 = GerarXML(pTipoDocumento, pDoc, pFinalidade, pUnidadeParametro, pEnviarXml, pTransacao, plog);
            }
            
            // The PDF is generated outside the transaction; the message it returns is not used.
            if (pEnviarPDF)
            {
                String cMensagemPDF = null;
                anexoPDFLogAnexo1 = GerarPDF(pDoc, pFinalidade, pUnidadeParametro, ParametroSistema.DrateVioCaminhoSistema, ParametroSistema.AvaWebRPT_Url,
                                                    out cMensagemPDF, pTransacao, plog, null);
            }
            #endregion

            #region  pDoc.EnviarPdfMdfe

            // When EnviarPdfMdfe = 1, a second row is built for the linked MDFe. Its key comes
            // from the ...MDFe fields, and the original document is kept in the ...Origem fields.
            // AtualizarEnvioDocumento later uses those to find the manifest composition row.
            if (pDoc.EnviarPdfMdfe == 1)
            {
                objMDFE = new fnc_avaproc_filaemail();
                objMDFE.Grupo = pDoc.Grupo;
                objMDFE.Empresa = pDoc.Empresa;
                objMDFE.Filial = pDoc.FilialMDFe;
                objMDFE.Unidade = pDoc.UnidadeMDFe;
                objMDFE.DiferenciadorNumero = pDoc.DiferenciadorNumeroMDFe;
                objMDFE.Serie = pDoc.SerieMDFe;
                objMDFE.NumeroSequencia = pDoc.NumeroMDFe;
                objMDFE.CodigoUsuario = pDoc.CodigoUsuarioMDFe;
                objMDFE.tipodocumento = (int)DocumentoEletronicoTipo.MDFe;
                objMDFE.EmissaoEletronica = (int)pDoc.EmissaoEletronicaMDFe;
                objMDFE.TipoDocumentoOrigem = pDoc.tipodocumento;
                objMDFE.FilialOrigem = pDoc.Filial;
                objMDFE.UnidadeOrigem = pDoc.Unidade;
                objMDFE.DiferenciadorNumeroOrigem = pDoc.DiferenciadorNumero;
                objMDFE.SerieOrigem = pDoc.Serie;
                objMDFE.NumeroSequenciaOrigem = pDoc.NumeroSequencia;

                // The MDFe PDF is generated only if the MDFe unit has parameters for type MDFe.
                // Otherwise the attachment stays null.
                unidade_parametro objUnidadeParametro = new unidade_parametroRepositorio(pTransacao.getContext()).Find(objMDFE.Grupo, objMDFE.Empresa, objMDFE.Filial, objMDFE.Unidade, (int)DocumentoEletronicoTipo.MDFe);
                if (objUnidadeParametro != null)
                {
                    string cMensagemMDFe = null;
                    
                    // PDF do MDFe
                    anexoPDFLogAnexoMDFE = GerarPDF(objMDFE, pFinalidade, objUnidadeParametro,
                                                ParametroSistema.DrateVioCaminhoSistema, ParametroSistema.AvaWebRPT_Url,
                                                out cMensagemMDFe, pTransacao, plog, null);
                }

                // When an MDFe PDF is requested but missing, this is false and the whole e-mail is
                // held back, even if the main attachments exist.
                lEmailMDFeEnviado = (anexoPDFLogAnexoMDFE != null);
            }

            #endregion

            // The generated attachments must match exactly what was asked for: both, XML only, or
            // PDF only. Example: XML and PDF requested but GerarPDF yields null, so no case
            // matches and nothing is written or marked.
            if ((pEnviarXml == true && xmlLogAnexo1 != null && pEnviarPDF == true && anexoPDFLogAnexo1 != null) ||
                (pEnviarXml == true && xmlLogAnexo1 != null && pEnviarPDF == false && anexoPDFLogAnexo1 == null) ||
                (pEnviarXml == false && xmlLogAnexo1 == null && pEnviarPDF == true && anexoPDFLogAnexo1 != null))
            {
                if (lEmailMDFeEnviado)
                {
                    // Abre transação
                    pTransacao.Begin();
                    // Everything from the e-mail insert to the status updates runs inside one
                    // transaction opened just above, and is committed or rolled back as a unit.
                    try
                    {
                        // Client copies always go through exportacaoarquivo.inserirEmail with an
                        // in-memory logemailenviado. No sequence is taken and no MDFe attachment
                        // is added on this path.
                        if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlCliente ||
                            pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlPdfCliente)
                        {
                            var objRepExportArq = new exportacaoarquivoRepositorio(pTransacao.getContext());
                            var listaArquivoAnexo = new List<logemailenviado_anexo>();
                            var objLogEmailEnviadoMain = new logemailenviado();
                            objLogEmailEnviadoMain.dtinc = DateTime.Now;
                            objLogEmailEnviadoMain.grupo = pDoc.Grupo;
                            objLogEmailEnviadoMain.empresa = pDoc.Empresa;
                            objLogEmailEnviadoMain.filial = pDoc.Filial;
                            objLogEmailEnviadoMain.unidade = pDoc.Unidade;
                            objLogEmailEnviadoMain.diferenciadornumero = pDoc.DiferenciadorNumero;
                            objLogEmailEnviadoMain.serie = pDoc.Serie;
                            objLogEmailEnviadoMain.numerosequencia = (pDoc.NumeroSequencia != null ? (long?)pDoc.NumeroSequencia : null);
                            objLogEmailEnviadoMain.cnpjcpfcodigo = pDoc.CnpjCpfCodigoEmissor;
                            objLogEmailEnviadoMain.emailsdestinatarios = pDoc.DestinatarioEmail;
                            objLogEmailEnviadoMain.emailretorno = pEmailRetorno;
                            // Title and body come from the template with macros filled in from the
                            // document and the settings.
                            objLogEmailEnviadoMain.titulo = pTemplateHtml.TituloSubstituirMacros(pTransacao.getContext(), pDoc, ParametroSistema);
                            objLogEmailEnviadoMain.texto = pTemplateHtml.SubstituirMacros(pTransacao.getContext(), pDoc, ParametroSistema);
                            objLogEmailEnviadoMain.prioridade = (int)LogEmailPrioridadeTipo.Alta;
                            objLogEmailEnviadoMain.usuarioinclusao = pDoc.CodigoUsuario;
                            objLogEmailEnviadoMain.dtenvio = null;
                            objLogEmailEnviadoMain.situacao = (int)LogEmailSituacaoTipo.Pendente;
                            objLogEmailEnviadoMain.tipoemail = pDoc.TipoEmailEnvio;
                            // For the plain-text e-mail type, tags are stripped from the body
                            // after macro replacement.
                            if (objLogEmailEnviadoMain.tipoemail == (int)LogEmailTipo.TextoPlano)
                            {
                                objLogEmailEnviadoMain.texto = this.StripHtml(objLogEmailEnviadoMain.texto);
                            }
                            objLogEmailEnviadoMain.tipodocumento = pDoc.tipodocumento;
                            // The document identifier is the CCe event id for a CCe and the access
                            // key for every other type.
                            objLogEmailEnviadoMain.identificadordocumento = pDoc.tipodocumento == (int)DocumentoEletronicoTipo.CCe ? pDoc.IdEventoCCE : pDoc.ChaveAcesso;
                            objLogEmailEnviadoMain.finalidadeemail = (short)pFinalidade;

                            if (xmlLogAnexo1 != null)
                            {
                                listaArquivoAnexo.Add(xmlLogAnexo1);
                            }
                            if (anexoPDFLogAnexo1 != null)
                            {
                                listaArquivoAnexo.Add(anexoPDFLogAnexo1);
                            }

                            // DesabilitarEnvioAutomaticoAvaExportacao is cast to int and handed to
                            // the export insert along with the finalidade.
                            objRepExportArq.inserirEmail(objLogEmailEnviadoMain, listaArquivoAnexo, pFinalidade, (int)pDoc.DesabilitarEnvioAutomaticoAvaExportacao);

                            AtualizarEnvioDocumento(pDoc, pFinalidade, pTransacao, plog);
                        }
                        else
                        {
                            //Instancia o repositório para gravação do email
                            var logEmailEnviadoRepositorio = new logemailenviadoRepositorio(pTransacao.getContext());
                            var logEmailEnviadoAnexoRepositorio = new logemailenviado_anexoRepositorio(pTransacao.getContext());
                            var objRepExportArq = new exportacaoarquivoRepositorio(pTransacao.getContext());

                            var objLogEmailEnviado = new logemailenviado();
                            var listaArquivoAnexo = new List<logemailenviado_anexo>();

                            // EmailCanhoto reuses the existing logemailenviado row given by
                            // SequenciaLogEmailEnviado. It removes that row's attachments, then
                            // sets situacao back to Pendente and clears dtenvio so the e-mail is
                            // sent again.
                            if (pTipoDocumento == (int)ParRepEnviarEmail_TipoDocumento.EmailCanhoto)
                            {
                                logEmailEnviadoAnexoRepositorio.Excluir(x => x.sequencia == pDoc.SequenciaLogEmailEnviado);

                                objLogEmailEnviado = logEmailEnviadoRepositorio.Find(pDoc.SequenciaLogEmailEnviado);
                                objLogEmailEnviado.situacao = (int)LogEmailSituacaoTipo.Pendente;
                                objLogEmailEnviado.dtenvio = null;
                                logEmailEnviadoRepositorio.Atualizar(objLogEmailEnviado, new string[] { "situacao", "dtenvio" });
                                logEmailEnviadoRepositorio.SaveAll();
                            }
                            else
                            {
                                // New e-mails take a sequence from logemailenviado in schema
                                // public. That number links the attachments to the e-mail below.
                                objLogEmailEnviado.sequencia = logEmailEnviadoRepositorio.Sequence("logemailenviado", "public");
                                objLogEmailEnviado.dtinc = DateTime.Now;
                                objLogEmailEnviado.grupo = pDoc.Grupo;
                                objLogEmailEnviado.empresa = pDoc.Empresa;
                                objLogEmailEnviado.filial = pDoc.Filial;
                                objLogEmailEnviado.unidade = pDoc.Unidade;
                                objLogEmailEnviado.diferenciadornumero = pDoc.DiferenciadorNumero;
                                objLogEmailEnviado.serie = pDoc.Serie;
                                objLogEmailEnviado.numerosequencia = (pDoc.NumeroSequencia != null ? (long?)pDoc.NumeroSequencia : null);
                                objLogEmailEnviado.cnpjcpfcodigo = pDoc.CnpjCpfCodigoEmissor;
                                objLogEmailEnviado.emailsdestinatarios = pDoc.DestinatarioEmail;
                                objLogEmailEnviado.emailretorno = pEmailRetorno;
                                objLogEmailEnviado.titulo = pTemplateHtml.TituloSubstituirMacros(pTransacao.getContext(), pDoc, ParametroSistema);
                                objLogEmailEnviado.texto = pTemplateHtml.SubstituirMacros(pTransacao.getContext(), pDoc, ParametroSistema);
                                objLogEmailEnviado.prioridade = (int)LogEmailPrioridadeTipo.Alta;
                                objLogEmailEnviado.usuarioinclusao = pDoc.CodigoUsuario;
                                objLogEmailEnviado.dtenvio = null;
                                objLogEmailEnviado.situacao = (int)LogEmailSituacaoTipo.Pendente;
                                objLogEmailEnviado.tipoemail = pDoc.TipoEmailEnvio;
                                if (objLogEmailEnviado.tipoemail == (int)LogEmailTipo.TextoPlano)
                                {
                                    objLogEmailEnviado.texto = this.StripHtml(objLogEmailEnviado.texto);
                                }
                                objLogEmailEnviado.tipodocumento = pDoc.tipodocumento;
                                objLogEmailEnviado.identificadordocumento = pDoc.tipodocumento == (int)DocumentoEletronicoTipo.CCe ? pDoc.IdEventoCCE : pDoc.ChaveAcesso;
                                objLogEmailEnviado.finalidadeemail = (short)pFinalidade;

                                // With exportaViaAvaExportacao set, the e-mail is not saved here.
                                // It and its attachments go to inserirEmail after the attachment
                                // steps.
                                if (!ParametroSistema.exportaViaAvaExportacao)
                                {
                                    logEmailEnviadoRepositorio.Adicionar(objLogEmailEnviado);
                                    logEmailEnviadoRepositorio.SaveAll();
                                }
                            }

                            // Each attachment is either saved under the e-mail's sequence or
                            // collected for the export insert, depending on the same flag.
                            if (xmlLogAnexo1 != null)
                            {
                                if (!ParametroSistema.exportaViaAvaExportacao)
                                {
                                    xmlLogAnexo1.sequencia = objLogEmailEnviado.sequencia;
                                    logEmailEnviadoAnexoRepositorio.Adicionar(xmlLogAnexo1);
                                    logEmailEnviadoAnexoRepositorio.SaveAll();
                                }
                                else
                                    listaArquivoAnexo.Add(xmlLogAnexo1);
                            }

                            if (anexoPDFLogAnexo1 != null)
                            {
                                if (!ParametroSistema.exportaViaAvaExportacao)
                                {
                                    anexoPDFLogAnexo1.sequencia = objLogEmailEnviado.sequencia;
                                    logEmailEnviadoAnexoRepositorio.Adicionar(anexoPDFLogAnexo1);
                                    logEmailEnviadoAnexoRepositorio.SaveAll();
                                }
                                else
                                    listaArquivoAnexo.Add(anexoPDFLogAnexo1);
                            }

                            // The linked MDFe PDF is added as a third attachment on the same
                            // e-mail.
                            if (anexoPDFLogAnexoMDFE != null)
                            {
                                if (!ParametroSistema.exportaViaAvaExportacao)
                                {
                                    anexoPDFLogAnexoMDFE.sequencia = objLogEmailEnviado.sequencia;
                                    logEmailEnviadoAnexoRepositorio.Adicionar(anexoPDFLogAnexoMDFE);
                                    logEmailEnviadoAnexoRepositorio.SaveAll();
                                }
                                else
                                    listaArquivoAnexo.Add(anexoPDFLogAnexoMDFE);
                            }

                            // The export path sends the e-mail and the collected attachments in
                            // one call.
                            if (ParametroSistema.exportaViaAvaExportacao)
                                objRepExportArq.inserirEmail(objLogEmailEnviado, listaArquivoAnexo, pFinalidade, (int)pDoc.DesabilitarEnvioAutomaticoAvaExportacao);

                            // The source document is marked first. The linked MDFe is then marked
                            // with finalidade RetornoAutomatico, which sets its composition row's
                            // PDF status.
                            AtualizarEnvioDocumento(pDoc, pFinalidade, pTransacao, plog);
                            if (pDoc.EnviarPdfMdfe == 1)
                                AtualizarEnvioDocumento(objMDFE, (int)DocumentoEletronicoEmailTipoMensagem.RetornoAutomatico, pTransacao, plog);
                        }

                        // Commit covers the e-mail row, the attachments, and every status update.
                        pTransacao.Commit();
                    }
                    catch (Exception e)
                    {
                        // On failure, everything is undone and the error is logged with the
                        // document key and SequenciaLogEmailEnviado, so the document stays
                        // unmarked.
                        pTransacao.Rollback();
                        plog.GravarLog(enuTipoLog.Error, ToString() + ".processarItemFilaDocumento", null, null, pDoc.tipodocumento, pDoc.Grupo, pDoc.Empresa, pDoc.Filial, pDoc.Unidade, pDoc.DiferenciadorNumero, pDoc.Serie, pDoc.NumeroSequencia, pDoc.CnpjCpfCodigoEmissor, null, null, pDoc.SequenciaLogEmailEnviado, e, EventoWindowsLog, EventoWindowsFonte);
                    }
                }
            }
        }

        /// <summary>
        /// Marks a document as handled for one finalidade by setting status columns to 2. The cases
        /// are tested in order and the first match returns. A type/finalidade pair that matches no
        /// case changes nothing, and a missing row is skipped.
        /// </summary>
        private void AtualizarEnvioDocumento(fnc_avaproc_filaemail pDoc, int pFinalidade, Transacao pTransacao, LogIncluir plog)
        {
            // CTe/NFe emission sets situacaoenvioemail on the lot-document row. When
            // EnviarPDF_Separadamente = 2, it also sets situacaoenvioemailpdf, since no separate
            // PDF e-mail follows.
            if ((pDoc.tipodocumento == (int)DocumentoEletronicoTipo.CTe || pDoc.tipodocumento == (int)DocumentoEletronicoTipo.NFe) &&
                pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EmissaoXmlPdf)
            {
                documentoeletronicolote_documentoRepositorio objDELDRepositorio = null;
                objDELDRepositorio = new documentoeletronicolote_documentoRepositorio(pTransacao.getContext());
                var objDELDBase = objDELDRepositorio.Find(pDoc.Grupo, pDoc.Empresa, pDoc.UfEmissor, pDoc.tipodocumento, pDoc.NumeroLote, pDoc.SequenciaDocumentoLote);
                if (objDELDBase != null)
                {
                    objDELDBase.situacaoenvioemail = 2;
                    // Atualizar gets the exact list of changed columns, so only those columns are
                    // written.
                    if (pDoc.EnviarPDF_Separadamente == 2)
                    {
                        objDELDBase.situacaoenvioemailpdf = 2;
                        objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenvioemail", "situacaoenvioemailpdf" });
                    }
                    else
                    {
                        objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenvioemail" });
                    }
                    objDELDRepositorio.SaveAll();
                }

                return;
            }

            // A CTe client XML copy sets the copy status for each part the document asked for.
            // Example: EnviarXML_Cliente = 1 and EnviarPDF_Cliente = 0 mark only
            // situacaoenviocopiaxml.
            if (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.CTe && pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlCliente)
            {
                documentoeletronicolote_documentoRepositorio objDELDRepositorio = null;
                objDELDRepositorio = new documentoeletronicolote_documentoRepositorio(pTransacao.getContext());
                var objDELDBase = objDELDRepositorio.Find(pDoc.Grupo, pDoc.Empresa, pDoc.UfEmissor, pDoc.tipodocumento, pDoc.NumeroLote, pDoc.SequenciaDocumentoLote);
                if (objDELDBase != null)
                {
                    if (pDoc.EnviarXML_Cliente == 1 && pDoc.EnviarPDF_Cliente == 1)
                    {
                        objDELDBase.situacaoenviocopiaxml = 2;
                        objDELDBase.situacaoenviocopiapdf = 2;
                        objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenviocopiaxml", "situacaoenviocopiapdf" });
                    }
                    else if (pDoc.EnviarXML_Cliente == 1)
                    {
                        objDELDBase.situacaoenviocopiaxml = 2;
                        objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenviocopiaxml" });
                    }
                    else if (pDoc.EnviarPDF_Cliente == 1)
                    {
                        objDELDBase.situacaoenviocopiapdf = 2;
                        objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenviocopiapdf" });
                    }

                    objDELDRepositorio.SaveAll();
                }

                return;
            }

            // CTe/NFe cancellation sets the flag on the registered-event row. That row is found by
            // SequenciaDocumentoLote alone.
            if ((pDoc.tipodocumento == (int)DocumentoEletronicoTipo.CTe || pDoc.tipodocumento == (int)DocumentoEletronicoTipo.NFe) &&
                pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.Cancelamento)
            {
                documentoeletronicoeventoregistradoRepositorio objDELDRepositorio = null;
                objDELDRepositorio = new documentoeletronicoeventoregistradoRepositorio(pTransacao.getContext());
                var objDELDBase = objDELDRepositorio.Find(pDoc.SequenciaDocumentoLote);
                if (objDELDBase != null)
                {
                    objDELDBase.situacaoenvioemail = 2;
                    objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenvioemail" });
                    objDELDRepositorio.SaveAll();
                }

                return;
            }

            // The client XML+PDF copy for CTe also updates the registered-event row, using the
            // same per-part rules as the lot-document case above.
            if (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.CTe && pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlPdfCliente)
            {
                documentoeletronicoeventoregistradoRepositorio objDELDRepositorio = null;
                objDELDRepositorio = new documentoeletronicoeventoregistradoRepositorio(pTransacao.getContext());
                var objDELDBase = objDELDRepositorio.Find(pDoc.SequenciaDocumentoLote);
                if (objDELDBase != null)
                {
                    if (pDoc.EnviarXML_Cliente == 1 && pDoc.EnviarPDF_Cliente == 1)
                    {
                        objDELDBase.situacaoenviocopiaxml = 2;
                        objDELDBase.situacaoenviocopiapdf = 2;
                        objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenviocopiaxml", "situacaoenviocopiapdf" });
                    }
                    else if (pDoc.EnviarXML_Cliente == 1)
                    {
                        objDELDBase.situacaoenviocopiaxml = 2;
                        objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenviocopiaxml" });
                    }
                    else if (pDoc.EnviarPDF_Cliente == 1)
                    {
                        objDELDBase.situacaoenviocopiapdf = 2;
                        objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenviocopiapdf" });
                    }

                    objDELDRepositorio.SaveAll();
                }

                return;
            }

            // CTe/NFe automatic return sets only the PDF status on the lot-document row.
            if ((pDoc.tipodocumento == (int)DocumentoEletronicoTipo.CTe || pDoc.tipodocumento == (int)DocumentoEletronicoTipo.NFe) &&
               pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.RetornoAutomatico)
            {
                documentoeletronicolote_documentoRepositorio objDELDRepositorio = null;
                objDELDRepositorio = new documentoeletronicolote_documentoRepositorio(pTransacao.getContext());
                var objDELDBase = objDELDRepositorio.Find(pDoc.Grupo, pDoc.Empresa, pDoc.UfEmissor, pDoc.tipodocumento, pDoc.NumeroLote, pDoc.SequenciaDocumentoLote);
                if (objDELDBase != null)
                {
                    objDELDBase.situacaoenvioemailpdf = 2;
                    objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenvioemailpdf" });
                    objDELDRepositorio.SaveAll();
                }

                return;
            }

            // For NFSe, the status column follows the finalidade. Any other finalidade leaves the
            // columns as they are, but SaveAll still runs.
            if (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.NFSe)
            {
                var objNotaFiscalServicoRepositorio = new notafiscalservicoRepositorio(pTransacao.getContext());
                var objNotaFiscalServicoBase = objNotaFiscalServicoRepositorio.Find(pDoc.Grupo, pDoc.Empresa, pDoc.Filial, pDoc.Unidade, pDoc.DiferenciadorNumero, pDoc.Serie, pDoc.NumeroSequencia);
                if (objNotaFiscalServicoBase != null)
                {
                    if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EmissaoXmlPdf)
                    {
                        objNotaFiscalServicoBase.situacaoenvioemail = 2;
                        objNotaFiscalServicoRepositorio.Atualizar(objNotaFiscalServicoBase, new string[] { "situacaoenvioemail" });
                    }
                    else if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.Cancelamento)
                    {
                        objNotaFiscalServicoBase.situacaoenvioemailcancelamento = 2;
                        objNotaFiscalServicoRepositorio.Atualizar(objNotaFiscalServicoBase, new string[] { "situacaoenvioemailcancelamento" });
                    }
                    else if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.RetornoAutomatico)
                    {
                        objNotaFiscalServicoBase.situacaoenvioemailpdf = 2;
                        objNotaFiscalServicoRepositorio.Atualizar(objNotaFiscalServicoBase, new string[] { "situacaoenvioemailpdf" });
                    }
                    objNotaFiscalServicoRepositorio.SaveAll();
                }

                return;
            }

            // For CCe, emission and automatic return update the registered-event row. Cancellation
            // and the client copies return without changes.
            if (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.CCe)
            {
                if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EmissaoXmlPdf || pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.RetornoAutomatico)
                {
                    documentoeletronicoeventoregistradoRepositorio objDELDRepositorio = null;
                    if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EmissaoXmlPdf)
                    {
                        objDELDRepositorio = new documentoeletronicoeventoregistradoRepositorio(pTransacao.getContext());
                        var objDELDBase = objDELDRepositorio.Find(pDoc.SequenciaDocumentoLote);
                        if (objDELDBase != null)
                        {
                            objDELDBase.situacaoenvioemail = 2;
                            if (pDoc.EnviarPDF_Separadamente == 2)
                            {
                                objDELDBase.situacaoenvioemailpdf = 2;
                                objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenvioemail", "situacaoenvioemailpdf" });
                            }
                            else
                            {
                                objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenvioemail" });
                            }
                            objDELDRepositorio.SaveAll();
                        }
                    }
                    else if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.RetornoAutomatico)
                    {
                        objDELDRepositorio = new documentoeletronicoeventoregistradoRepositorio(pTransacao.getContext());
                        var objDELDBase = objDELDRepositorio.Find(pDoc.SequenciaDocumentoLote);
                        if (objDELDBase != null)
                        {
                            objDELDBase.situacaoenvioemailpdf = 2;
                            objDELDRepositorio.Atualizar(objDELDBase, new string[] { "situacaoenvioemailpdf" });
                            objDELDRepositorio.SaveAll();
                        }
                    }
                }

                return;
            }

            // For MDFe with emission, cancellation or automatic return, the manifest composition
            // row is found. It is keyed by the manifest plus the origin document fields filled in
            // for the linked MDFe.
            if (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.MDFe && new List<int> { (int)DocumentoEletronicoEmailTipoMensagem.EmissaoXmlPdf, (int)DocumentoEletronicoEmailTipoMensagem.Cancelamento, (int)DocumentoEletronicoEmailTipoMensagem.RetornoAutomatico }.Contains(pFinalidade))
            {
                var objRepManifestoComp = new manifestoeletronico_composicaoRepositorio(pTransacao.getContext());
                // Rows from the MDFe queue may have empty ...Origem fields, and then this lookup
                // finds no row and nothing is marked.
                var objManifestoComp = objRepManifestoComp.Get(x =>
                    x.grupo == pDoc.Grupo &&
                    x.empresa == pDoc.Empresa &&
                    x.filial == pDoc.Filial &&
                    x.unidade == pDoc.Unidade &&
                    x.diferenciadornumero == pDoc.DiferenciadorNumero &&
                    x.serie == pDoc.Serie &&
                    x.numero == pDoc.NumeroSequencia &&
                    x.tipodocumento == pDoc.TipoDocumentoOrigem &&
                    x.filialdocumento == pDoc.FilialOrigem &&
                    x.unidadedocumento == pDoc.UnidadeOrigem &&
                    x.diferenciadornumerodocumento == pDoc.DiferenciadorNumeroOrigem &&
                    x.seriedocumento == pDoc.SerieOrigem &&
                    x.numerodocumento == pDoc.NumeroSequenciaOrigem
                ).FirstOrDefault();

                if (objManifestoComp != null)
                {
                    if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EmissaoXmlPdf)
                    {
                        objManifestoComp.situacaoenvioemailxml = 2;
                        if (pDoc.EnviarPDF_Separadamente == 2)
                        {
                            objManifestoComp.situacaoenvioemailpdf = 2;
                            objRepManifestoComp.Atualizar(objManifestoComp, new string[] { "situacaoenvioemailxml", "situacaoenvioemailpdf" });
                        }
                        else
                        {
                            objRepManifestoComp.Atualizar(objManifestoComp, new string[] { "situacaoenvioemailxml" });
                        }
                    }
                    else if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.Cancelamento)
                    {
                        objManifestoComp.situacaoenvioemailcancelamento = 2;
                        objRepManifestoComp.Atualizar(objManifestoComp, new string[] { "situacaoenvioemailcancelamento" });
                    }
                    else if (pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.RetornoAutomatico)
                    {
                        objManifestoComp.situacaoenvioemailpdf = 2;
                        objRepManifestoComp.Atualizar(objManifestoComp, new string[] { "situacaoenvioemailpdf" });
                    }
                    objRepManifestoComp.SaveAll();
                }

                return;
            }
        }

        /// <summary>
        /// Refills a queue row's key fields through ref from the stored document. CTe and NFe are
        /// found by access key within grupo and empresa, and CCe by its numeric key. It returns
        /// true only when a record was found; other types return false untouched.
        /// </summary>
        private bool PreencherCamposReenvio(ref fnc_avaproc_filaemail pDoc, Transacao pTransacao, LogIncluir plog) {
            var lret = false;
            int nGrupo = pDoc.Grupo;
            int nEmpresa = pDoc.Empresa;
            int? nFilial = pDoc.Filial;
            int? nUnidade = pDoc.Unidade;
            int? nDiferenciador = pDoc.DiferenciadorNumero;
            int? nNumero = pDoc.NumeroSequencia;
            string cChaveAcesso = pDoc.ChaveAcesso;
            int nTipoDocumento = pDoc.tipodocumento;
            // The search values are copied into locals first, so the query lambdas capture fixed
            // values and not the ref parameter being overwritten.
            switch (nTipoDocumento)
            {
                case (int)DocumentoEletronicoTipo.CTe:
                    var conhecimento = new conhecimentoRepositorio(pTransacao.getContext()).Get(x => x.grupo == nGrupo && x.empresa == nEmpresa && x.chaveacessocte == cChaveAcesso).FirstOrDefault();
                    if (conhecimento != null)
                    {
                        pDoc.Grupo = conhecimento.grupo;
                        pDoc.Empresa = conhecimento.empresa;
                        pDoc.Filial = conhecimento.filial;
                        pDoc.Unidade = conhecimento.unidade;
                        pDoc.DiferenciadorNumero = conhecimento.diferenciadornumero;
                        pDoc.Serie = conhecimento.serie;
                        pDoc.NumeroSequencia = conhecimento.numero;
                        pDoc.ChaveAcesso = conhecimento.chaveacessocte;
                        lret = true;
                    }

                    break;
                case (int)DocumentoEletronicoTipo.NFe:
                    var notafiscalsaida = new notafiscalsaidaRepositorio(pTransacao.getContext()).Get(x => x.grupo == nGrupo && x.empresa == nEmpresa && x.chaveacessonfe == cChaveAcesso).FirstOrDefault();
                    if (notafiscalsaida != null)
                    {
                        pDoc.Grupo = notafiscalsaida.grupo;
                        pDoc.Empresa = notafiscalsaida.empresa;
                        pDoc.Filial = notafiscalsaida.filial;
                        pDoc.Unidade = notafiscalsaida.unidade;
                        pDoc.CnpjCpfCodigoEmissor = notafiscalsaida.cnpjcpfcodigoemissor;
                        pDoc.DiferenciadorNumero = notafiscalsaida.diferenciadornumero;
                        pDoc.Serie = notafiscalsaida.serie;
                        pDoc.NumeroSequencia = notafiscalsaida.numero;
                        pDoc.ChaveAcesso = notafiscalsaida.chaveacessonfe;
                        lret = true;
                    }

                    break;
                case (int)DocumentoEletronicoTipo.CCe:
                    var objCC = new cartacorrecaoRepositorio(pTransacao.getContext()).Find(nGrupo, nEmpresa, nFilial, nUnidade,  nDiferenciador, nNumero);
                    if (objCC != null)
                    {
                        pDoc.Grupo = objCC.grupo;
                        pDoc.Empresa = objCC.empresa;
                        pDoc.Filial = objCC.filial;
                        pDoc.Unidade = objCC.unidade;
                        pDoc.DiferenciadorNumero = objCC.diferenciadornumero;
                        pDoc.NumeroSequencia = objCC.numero;
                        // The access key is taken as the 44 characters starting at index 8 of
                        // ideventocce. Ids shorter than 52 characters make Substring throw.
                        pDoc.ChaveAcesso = objCC.ideventocce.Substring(8, 44);
                        pDoc.tipodocumentoCCe = objCC.tipodocumentoorigem;
                        pDoc.NumeroDocumentoCCe = objCC.numerosequenciadocumentoorigem;
                        pDoc.IdEventoCCE = objCC.ideventocce;
                        lret = true;
                    }
                    break;
            }
            return lret;
        }

        /// <summary>
        /// Works out whether a unit sends XML and/or PDF. The environment (homologation or
        /// production) comes from emitirdocumentoeletronico, and the send modes come from the unit
        /// or from client overrides. It returns true only when at least one of the two is enabled.
        /// </summary>
        private bool ValidarUnidadeParametro(unidade_parametro pUnidadeParametro, out bool pEnviarXml, out bool pEnviarPDF, int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pEnviarXml_Cliente, int pEnviarPDF_Cliente, 
            Transacao pTransacao, LogIncluir plog)
        {
            var lRet = false;
            string cMsg = "";
            int emitirdocumentoeletronico = (int)DocEletronicoEmissao_EmitirDocumento.EmitirDocumento_NaoDefinido;
            int enviarxmlaposautorizacao = (int)DocEletronicoEmails_ModoEnvioAposAutorizado.NaoEnviar;
            int enviarpdfaposautorizacao = (int)DocEletronicoEmails_ModoEnvioAposAutorizado.NaoEnviar;
            pEnviarXml = false;
            pEnviarPDF = false;

            // Missing parameters are logged as an error and return false with both outputs false.
            if (pUnidadeParametro == null)
            {
                cMsg = string.Format("Não foi definido os parâmetros da unidade do tipo de documento {0} para a GEFU: {1}.{2}.{3}.{4} ", pTipoDocumento, pGrupo, pEmpresa, pFilial, pUnidade);
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ValidarUnidadeParametro", cMsg);
                lRet = false;
                return lRet;
            }

            // CCe has its own emission and send-mode columns; the other types use the general
            // ones.
            if (pTipoDocumento != (int)DocumentoEletronicoTipo.CCe)
            {
                emitirdocumentoeletronico = pUnidadeParametro.emitirdocumentoeletronico;
            }
            else
            {
                emitirdocumentoeletronico = (int)pUnidadeParametro.emitirdocumentoeletronicocce;
            }

            // A client value other than NaoDefinido replaces the unit's XML mode; the same rule
            // applies to the PDF mode below.
            if (pEnviarXml_Cliente == (int)ValidacaoUnidadeParametro.NaoDefinido)
            {
                if (pTipoDocumento != (int)DocumentoEletronicoTipo.CCe)
                {
                    enviarxmlaposautorizacao = (int)pUnidadeParametro.enviarxmlaposautorizacao;
                }
                else
                {
                    enviarxmlaposautorizacao = (int)pUnidadeParametro.enviarxmlaposautorizacaocce;
                }
            }
            else
            {
                enviarxmlaposautorizacao = pEnviarXml_Cliente;
            }

            if (pEnviarPDF_Cliente == (int)ValidacaoUnidadeParametro.NaoDefinido)
            {
                if (pTipoDocumento != (int)DocumentoEletronicoTipo.CCe)
                {
                    enviarpdfaposautorizacao = (int)pUnidadeParametro.enviarpdfaposautorizacao;
                }
                else
                {
                    enviarpdfaposautorizacao = (int)pUnidadeParametro.enviarpdfaposautorizacaocce;
                }
            }
            else
            {
                enviarpdfaposautorizacao = pEnviarPDF_Cliente;
            }

            // With the environment undefined, or both modes at NaoEnviar, nothing is enabled and
            // the result is false.
            if (emitirdocumentoeletronico != (int)DocEletronicoEmissao_EmitirDocumento.EmitirDocumento_NaoDefinido)
            {
                if ((enviarxmlaposautorizacao != (int)DocEletronicoEmails_ModoEnvioAposAutorizado.NaoEnviar) ||
                    (enviarpdfaposautorizacao != (int)DocEletronicoEmails_ModoEnvioAposAutorizado.NaoEnviar))
                {
                    // Each mode is matched against the environment. Example: Homologacao with XML
                    // mode EnviarXMLProducao and PDF mode EnviarXMLHomologacaoProducao gives XML
                    // false and PDF true, so the result is true.
                    if (emitirdocumentoeletronico == (int)DocEletronicoEmissao_EmitirDocumento.EmitirDocumento_Homologacao)
                    {
                        if ((enviarxmlaposautorizacao == (int)DocEletronicoEmails_ModoEnvioAposAutorizado.EnviarXMLHomologacao) ||
                            (enviarxmlaposautorizacao == (int)DocEletronicoEmails_ModoEnvioAposAutorizado.EnviarXMLHomologacaoProducao))
                        {
                            pEnviarXml = true;
                        }

                        if ((enviarpdfaposautorizacao == (int)DocEletronicoEmails_ModoEnvioAposAutorizado.EnviarXMLHomologacao) ||
                            (enviarpdfaposautorizacao == (int)DocEletronicoEmails_ModoEnvioAposAutorizado.EnviarXMLHomologacaoProducao))
                        {
                            pEnviarPDF = true;
                        }
                    }
                    else
                    {
                        if ((enviarxmlaposautorizacao == (int)DocEletronicoEmails_ModoEnvioAposAutorizado.EnviarXMLProducao) ||
                            (enviarxmlaposautorizacao == (int)DocEletronicoEmails_ModoEnvioAposAutorizado.EnviarXMLHomologacaoProducao))
                        {
                            pEnviarXml = true;
                        }

                        if ((enviarpdfaposautorizacao == (int)DocEletronicoEmails_ModoEnvioAposAutorizado.EnviarXMLProducao) ||
                            (enviarpdfaposautorizacao == (int)DocEletronicoEmails_ModoEnvioAposAutorizado.EnviarXMLHomologacaoProducao))
                        {
                            pEnviarPDF = true;
                        }
                    }

                    // At least one enabled output makes the result true.
                    if ((pEnviarXml || pEnviarPDF))
                    {
                        lRet = true;
                    }
                }
            }

            return lRet;
        }

        /// <summary>
        /// Builds the report parameter list for one document. It switches on pDoc.tipodocumento,
        /// not on pTipoDocumento. Names and casing differ by report, for example "Diferenciador"
        /// versus "Diferenciadornumero". Any other type returns an empty list.
        /// </summary>
        private List<Param> parametroRelatorio(int pTipoDocumento, fnc_avaproc_filaemail pDoc)
        {
            var listaRetorno = new List<Param>();

            switch (pDoc.tipodocumento)
            {
                case (int)DocumentoEletronicoTipo.CTe:
                    listaRetorno.Add(new Param() { nome = "Grupo", value = Convert.ToString(pDoc.Grupo) });
                    listaRetorno.Add(new Param() { nome = "Empresa", value = Convert.ToString(pDoc.Empresa) });
                    listaRetorno.Add(new Param() { nome = "Filial", value = Convert.ToString(pDoc.Filial) });
                    listaRetorno.Add(new Param() { nome = "Unidade", value = Convert.ToString(pDoc.Unidade) });
                    listaRetorno.Add(new Param() { nome = "Diferenciador", value = Convert.ToString(pDoc.DiferenciadorNumero) });
                    listaRetorno.Add(new Param() { nome = "Serie", value = Convert.ToString(pDoc.Serie) });
                    // NumeroInicial and NumeroFinal both receive the document number, so the
                    // report covers exactly one document.
                    listaRetorno.Add(new Param() { nome = "NumeroInicial", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "NumeroFinal", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "Usuario", value = Convert.ToString(pDoc.CodigoUsuario) });
                    listaRetorno.Add(new Param() { nome = "DacteImpressa", value = "Todos" });
                    break;
                case (int)DocumentoEletronicoTipo.NFSe:
                    listaRetorno.Add(new Param() { nome = "Grupo", value = Convert.ToString(pDoc.Grupo) });
                    listaRetorno.Add(new Param() { nome = "Empresa", value = Convert.ToString(pDoc.Empresa) });
                    listaRetorno.Add(new Param() { nome = "Filial", value = Convert.ToString(pDoc.Filial) });
                    listaRetorno.Add(new Param() { nome = "Unidade", value = Convert.ToString(pDoc.Unidade) });
                    listaRetorno.Add(new Param() { nome = "Diferenciadornumero", value = Convert.ToString(pDoc.DiferenciadorNumero) });
                    listaRetorno.Add(new Param() { nome = "Serie", value = Convert.ToString(pDoc.Serie) });
                    listaRetorno.Add(new Param() { nome = "Numeroinicial", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "Numerofinal", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "Codigousuario", value = Convert.ToString(pDoc.CodigoUsuario) });
                    break;
                case (int)DocumentoEletronicoTipo.NFe:
                    listaRetorno.Add(new Param() { nome = "Grupo", value = Convert.ToString(pDoc.Grupo) });
                    listaRetorno.Add(new Param() { nome = "Empresa", value = Convert.ToString(pDoc.Empresa) });
                    listaRetorno.Add(new Param() { nome = "Filial", value = Convert.ToString(pDoc.Filial) });
                    listaRetorno.Add(new Param() { nome = "Unidade", value = Convert.ToString(pDoc.Unidade) });
                    listaRetorno.Add(new Param() { nome = "Diferenciadornumero", value = Convert.ToString(pDoc.DiferenciadorNumero) });
                    listaRetorno.Add(new Param() { nome = "Serie", value = Convert.ToString(pDoc.Serie) });
                    listaRetorno.Add(new Param() { nome = "NumeroInicial", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "NumeroFinal", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "Codigousuario", value = Convert.ToString(pDoc.CodigoUsuario) });
                    listaRetorno.Add(new Param() { nome = "Cnpjcpfcodigoemissor", value = Convert.ToString(pDoc.CnpjCpfCodigoEmissor) });
                    break;
                // The literal 7 case has no enum constant here; it uses Sequencia rather than a
                // number range.
                case 7://Fatura
                    listaRetorno.Add(new Param() { nome = "Grupo", value = Convert.ToString(pDoc.Grupo) });
                    listaRetorno.Add(new Param() { nome = "Empresa", value = Convert.ToString(pDoc.Empresa) });
                    listaRetorno.Add(new Param() { nome = "Filial", value = Convert.ToString(pDoc.Filial) });
                    listaRetorno.Add(new Param() { nome = "Unidade", value = Convert.ToString(pDoc.Unidade) });
                    listaRetorno.Add(new Param() { nome = "Sequencia", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "Usuario", value = Convert.ToString(pDoc.CodigoUsuario) });
                    break;
                case (int)DocumentoEletronicoTipo.CRT://CRT
                    listaRetorno.Add(new Param() { nome = "Grupo", value = Convert.ToString(pDoc.Grupo) });
                    listaRetorno.Add(new Param() { nome = "Empresa", value = Convert.ToString(pDoc.Empresa) });
                    listaRetorno.Add(new Param() { nome = "Filial", value = Convert.ToString(pDoc.Filial) });
                    listaRetorno.Add(new Param() { nome = "Unidade", value = Convert.ToString(pDoc.Unidade) });
                    listaRetorno.Add(new Param() { nome = "DiferenciadorSequencia", value = Convert.ToString(pDoc.DiferenciadorNumero) });
                    listaRetorno.Add(new Param() { nome = "Sequencia", value = Convert.ToString(pDoc.NumeroSequencia) });
                    // CRT prints one copy with no originals or backs, and Imprimir "2" as its own
                    // comment gives.
                    listaRetorno.Add(new Param() { nome = "QuantidadeOriginal", value = "0" });
                    listaRetorno.Add(new Param() { nome = "QuantidadeCopia", value = "1" });
                    listaRetorno.Add(new Param() { nome = "QuantidadeVerso", value = "0" });
                    listaRetorno.Add(new Param() { nome = "Imprimir", value = "2" }); //2-Todas as folhas
                    break;
                case (int)DocumentoEletronicoTipo.CCe:
                    listaRetorno.Add(new Param() { nome = "Grupo", value = Convert.ToString(pDoc.Grupo) });
                    listaRetorno.Add(new Param() { nome = "Empresa", value = Convert.ToString(pDoc.Empresa) });
                    listaRetorno.Add(new Param() { nome = "Filial", value = Convert.ToString(pDoc.Filial) });
                    listaRetorno.Add(new Param() { nome = "Unidade", value = Convert.ToString(pDoc.Unidade) });
                    listaRetorno.Add(new Param() { nome = "DiferenciadorNumero", value = Convert.ToString(pDoc.DiferenciadorNumero) });
                    listaRetorno.Add(new Param() { nome = "NumeroInicial", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "NumeroFinal", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "Usuario", value = Convert.ToString(pDoc.CodigoUsuario) });
                    break;
                case (int)DocumentoEletronicoTipo.MDFe:
                    listaRetorno.Add(new Param() { nome = "Grupo", value = Convert.ToString(pDoc.Grupo) });
                    listaRetorno.Add(new Param() { nome = "Empresa", value = Convert.ToString(pDoc.Empresa) });
                    listaRetorno.Add(new Param() { nome = "Filial", value = Convert.ToString(pDoc.Filial) });
                    listaRetorno.Add(new Param() { nome = "Unidade", value = Convert.ToString(pDoc.Unidade) });
                    listaRetorno.Add(new Param() { nome = "Diferenciador", value = Convert.ToString(pDoc.DiferenciadorNumero) });
                    listaRetorno.Add(new Param() { nome = "Serie", value = Convert.ToString(pDoc.Serie) });
                    listaRetorno.Add(new Param() { nome = "NumeroInicial", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "NumeroFinal", value = Convert.ToString(pDoc.NumeroSequencia) });
                    listaRetorno.Add(new Param() { nome = "Usuario", value = Convert.ToString(pDoc.CodigoUsuario) });
                    break;
            }

            return listaRetorno;
        }

        /// <summary>
        /// Maps a type to its display acronym. A null type gives an empty string, and a type
        /// outside the six listed throws KeyNotFoundException from the indexer.
        /// </summary>
        public static string SiglaDocumento(int? pTipoDocumento)
        {
            if (pTipoDocumento == null)
                return "";

            var ListTipoDocumentoSigla = new Dictionary<int, string>();
            ListTipoDocumentoSigla.Add((int)DocumentoEletronicoTipo.CTe, "CT-e");
            ListTipoDocumentoSigla.Add((int)DocumentoEletronicoTipo.NFSe, "NFS-e");
            ListTipoDocumentoSigla.Add((int)DocumentoEletronicoTipo.NFe, "NF-e");
            ListTipoDocumentoSigla.Add((int)DocumentoEletronicoTipo.MDFe, "MDF-e");
            ListTipoDocumentoSigla.Add((int)DocumentoEletronicoTipo.CCe, "CC-e");
            ListTipoDocumentoSigla.Add((int)DocumentoEletronicoTipo.CRT, "CRT");

            return ListTipoDocumentoSigla[pTipoDocumento.Value];
        }
        
        /// <summary>
        /// Encodes a string as UTF-8 bytes with no byte-order mark, using a new encoder per call.
        /// </summary>
        private static byte[] StrToByteArray(string str)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(str);
        }

        private string StripHtml(string source)
        {
            // Turns HTML into plain text in four passes: it removes everything from the first
            // <head to the last head>, removes &nbsp; entirely with no space left in its place,
            // removes every tag, and drops blank lines. Example: "<p>A&nbsp;B</p>" becomes "AB".
            string result;

            // Remove HTML Development formatting
            result = Regex.Replace(source, @"<head[\w\W]+head>", string.Empty, RegexOptions.Multiline);
            // Remove step-formatting
            result = Regex.Replace(result, @"&nbsp;", string.Empty);

            // Remove all tags
            result = Regex.Replace(result, @"<[^>]*>", string.Empty);
            // Remove blank lines
            result = Regex.Replace(result, @"^\s*$\n", string.Empty, RegexOptions.Multiline);

            // The text is not HTML-decoded, so entities other than &nbsp; remain as written.
            return result;
        }

        /// <summary>
        /// Worker loop for contracted-redispatch e-mails, with the same per-pass transaction, no
        /// exit condition, and restart-by-tick behavior as ThreadEmail.
        /// </summary>
        private void ThreadEmailRedespachoContratado(int pGrupo, int pEmpresa, int pFilial, int pUnidade)
        {
            try
            {
                while (true)
                {
                    using (Transacao pTransacao = new Transacao())
                    {
                        var plog = new LogIncluir(enuCodigoServico.AvaProc, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        pTransacao.SetProcedureLog(plog.GravaLog);

                        ProcessarEmailRedespachoContratado(pGrupo, pEmpresa, pFilial, pUnidade, pTransacao, plog);
                    }
                    Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento));
                }
            }
            catch (Exception e)
            {
                // registrar exceção: por hora apenas em evento no windows
                EventoWindows.GravarEvento(AvaProc.EventoWindowsLog, AvaProc.EventoWindowsFonte, null, EventLogEntryType.Error, e);
            }
        }

        /// <summary>
        /// Generates contracted-redispatch e-mails. Work is done through database functions for
        /// each redespachocontratado_parametro row with enviaremail = 1 inside the unit filter.
        /// Each function returns an error text that is logged when it is not empty. There is no try
        /// here, so an exception ends the pass and reaches the worker's catch.
        /// </summary>
        public void ProcessarEmailRedespachoContratado(int pGrupo, int pEmpresa, int pFilial, int pUnidade, Transacao pTransacao, LogIncluir plog)
        {
            var dataIniPesquisa = DateTime.Today.AddDays(-ParametroSistema.DiaAnteriorGerarFila);

            // A zero filter value matches every row in that column. Example: pGrupo = 0 with
            // pEmpresa = 2 selects all groups' rows for empresa 2.
            foreach (var parametro in pTransacao.getContext().redespachocontratado_parametro.Where(r => (r.grupo == pGrupo || pGrupo == 0) && (r.empresa == pEmpresa || pEmpresa == 0) &&
            (r.filial == pFilial || pFilial == 0) && (r.unidade == pUnidade || pUnidade == 0) && r.enviaremail == 1).ToList())
            {
                // A missing title and a missing body are each logged, so both gaps appear in the
                // log.
                if (String.IsNullOrEmpty(parametro.tituloemailredespachocontratado))
                {
                    plog.GravarLog(enuTipoLog.Error, "AvaProc.ProcessarEmailRedespachoContratado", string.Format("O Título de Email de Redespacho Contratado para o Grupo: {0}, Empresa: {1}, Filial: {2} e Unidade: {3} não está definido.", parametro.grupo, parametro.empresa ,parametro.filial, parametro.unidade), "");
                }
                if (String.IsNullOrEmpty(parametro.conteudoemailredespachocontratadohtml))
                {
                    plog.GravarLog(enuTipoLog.Error, "AvaProc.ProcessarEmailRedespachoContratado", string.Format("O Conteúdo de Email de Redespacho Contratado para o Grupo: {0}, Empresa: {1}, Filial: {2} e Unidade: {3} não está definido.", parametro.grupo, parametro.empresa, parametro.filial, parametro.unidade), "");
                }

                // Pending documents are fetched only when both title and body are set.
                if (!String.IsNullOrEmpty(parametro.tituloemailredespachocontratado) && !String.IsNullOrEmpty(parametro.conteudoemailredespachocontratadohtml))
                {
                    // Pending documents are read for the parameter row's own unit from the start
                    // date. These rows either carry a monitoring sequence or a JSON list of
                    // redispatch documents.
                    var documentos = new Repositorio.DAL.Funcoes.Fnc_redespachocontratado_email_pendente(pTransacao.getContext()).Executar(parametro.grupo, parametro.empresa, parametro.filial, parametro.unidade, dataIniPesquisa);
                    foreach (var documento in documentos)
                    {
                        #region Documentos de manutenção
                        // A non-zero sequencia marks a row from the monitoring queue. It is
                        // handled by the automatic function, and continue then skips the JSON
                        // path.
                        if (documento.sequencia != 0)
                        {
                            var executargeracao = false;
                            // dratevioi = 1 reads monitoring through the 200 queue function, and
                            // other values through the standard one. The e-mail is generated only
                            // when gerarconhecimento equals 9.
                            if (documento.dratevioi == 1)
                            {
                                if (new fnc_fila_200_monitoramentoFuncao(pTransacao.getContext()).Executar(documento.sequencia).gerarconhecimento == 9)
                                {
                                    executargeracao = true;
                                }
                            }
                            else
                            {
                                if (new fnc_fila_monitoramentoFuncao(pTransacao.getContext()).Executar(documento.sequencia).gerarconhecimento == 9)
                                {
                                    executargeracao = true;
                                }
                            }
                            if (executargeracao)
                            {
                                // The function returns rows whose first element holds an error
                                // message. An empty or null text means no error.
                                var fncEmail = new fnc_redespachocontratadoautomatico_enviaremail(pTransacao.getContext()).Executar(documento.sequencia);
                                if (!String.IsNullOrEmpty(fncEmail[0].fnc_redespachocontratadoautomatico_enviaremail))
                                {
                                    plog.GravarLog(enuTipoLog.Error, "AvaProc.ProcessarEmailRedespachoContratado",
                                        String.Format("Erro ao gerar e-mail redespacho contratado automático Grupo:{0}, Empresa:{1}, Filial:{2}, Unidade:{3}, Sequencia:{4}, Mensagem:{5}.",
                                        parametro.grupo, parametro.empresa, parametro.filial, parametro.unidade, documento.sequencia, fncEmail[0].fnc_redespachocontratadoautomatico_enviaremail), "",
                                        (int)DocumentoEletronicoTipo.CTeOS,
                                        parametro.grupo,
                                        parametro.empresa,
                                        parametro.filial,
                                        parametro.unidade,
                                        null,
                                        null,
                                        documento.sequencia);
                                }
                            }
                            // Rows with a sequence never go on to the JSON path, whether or not
                            // the e-mail was generated.
                            continue;
                        }
                        #endregion

                        // jsondocumentos is read as a list of redespachocontratado records, each
                        // giving the key the per-document function needs.
                        var serializerReenviarEmail = new JavaScriptSerializer();
                        var listaReenviarEmail = serializerReenviarEmail.Deserialize<List<Entidades.Repositorios.redespachocontratado>>(documento.jsondocumentos);

                        foreach (var item in listaReenviarEmail)
                        {
                            // An e-mail is requested for each listed document. A non-empty return
                            // text is logged with the document's key and emission date, and the
                            // loop moves on to the next item.
                            var fncEmail = new fnc_redespachocontratado_enviaremail(pTransacao.getContext()).Executar(item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadornumero,item.numero);
                            if (!String.IsNullOrEmpty(fncEmail[0].fnc_redespachocontratado_enviaremail))
                            {
                                plog.GravarLog(enuTipoLog.Error, "AvaProc.ProcessarEmailRedespachoContratado",
                                    String.Format("Erro ao gerar e-mail redespacho contratado Grupo:{0}, Empresa:{1}, Filial:{2}, Unidade:{3}, Diferenciador:{4}, Número:{5}, Mensagem:{6}.",
                                    item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadornumero, item.numero, fncEmail[0].fnc_redespachocontratado_enviaremail), "",
                                    (int)DocumentoEletronicoTipo.CTeOS,
                                    item.grupo,
                                    item.empresa,
                                    item.filial,
                                    item.unidade,
                                    item.diferenciadornumero,
                                    null,
                                    item.numero,
                                    null,
                                    item.dtemissao);
                            }
                        }
                    }
                }
            }
        }
    }
}
