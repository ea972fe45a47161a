/*
 * Sends electronic service invoices to an NFSe web service and reads back their results, and runs
 * a loop that hands pending electronic freight payments to worker threads. ProcessarNFSE takes a
 * batch for one group and company and calls the service according to each invoice's situacaonfse
 * code. It logs any unfavourable return, then passes a per-invoice failure flag to
 * RegistraQtdDeTentativasNfse, which adds one to the stored attempt counter.
 * ExecutarProcedimentoPEF repeats while bNonStop is true: it loads pending payments, groups them
 * by group, company and branch, and starts one ThreadPEF per key not already listed in
 * ControleExecucaoThreadPEF. RemoveThreadListaNFSe applies the same pruning to
 * ControleExecucaoThreadNFSe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Xml.Serialization;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Services.WS.NFSe;
using Repositorio.Services.Maintenance;
using Repositorio.Util;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json;
using System.Web.Services.Protocols;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        /// <summary>
        /// Works through the list in order on the caller's pTransacao context. A missing company
        /// configuration ends the whole batch before any web call. Failures inside one invoice's
        /// web call are caught there, so the loop moves on to the next invoice.
        /// </summary>
        public void ProcessarNFSE(int pGrupo, int pEmpresa, int pFilial, List<notafiscalservico> pNotaFiscalServico, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // One repository serves the whole batch; it is used to look an invoice up again
                // after Enviar.
                using (notafiscalservicoRepositorio NotaFiscalServicoRepositorio = new notafiscalservicoRepositorio(pTransacao.getContext()))
                {
                    empresa_configuracao pEmpresaConfiguracao = null;

                    // The configuration is keyed by group and company only, so every branch in the
                    // batch shares it; this repository is disposed right after the lookup.
                    using (empresa_configuracaoRepositorio EmpresaConfiguracaoRepositorio = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                        pEmpresaConfiguracao = EmpresaConfiguracaoRepositorio.Find(new object[] { pGrupo, pEmpresa });

                    if (pEmpresaConfiguracao == null)
                    {
                        var msg = string.Format("Grupo: {0}, Empresa: {1} não possui configuração definida.", pGrupo, pEmpresa);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNFSE", msg, null, null, pGrupo, pEmpresa);
                        // Returning here skips every invoice, including the attempt-counter
                        // update.
                        return;
                    }


                    foreach (notafiscalservico nfse in pNotaFiscalServico)
                    {
                        // Reset for each invoice and set only by the failure cases below; it
                        // decides whether RegistraQtdDeTentativasNfse increments the counter.
                        Boolean bErro = false;

                        // Codes 5 and 1 are tested in two separate ifs on the same object. An
                        // invoice with any other code skips both and reaches the counter call with
                        // bErro false, so nothing is recorded for it.
                        if (nfse.situacaonfse == 5) // método Enviar
                        {
                            // A new proxy is created per invoice; the URL is cUrlWebService plus a
                            // fixed relative path, so the base value must end with a path
                            // separator.
                            Repositorio.Services.WS.NFSe.NFSe NFSe = new Repositorio.Services.WS.NFSe.NFSe();
                            NFSe.Url = cUrlWebService + "DrateVio/EDIWS/NFSe.asmx";
                            try
                            {
                                // The invoice is identified to the service by the same seven-part
                                // key used for every repository Find in this file.
                                RetornoNFSe Retorno = NFSe.Enviar(nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);

                                // The three branches are exclusive and are tested in this order:
                                // processing status Item2, then invoice status Item2, then both
                                // Item0. The first two log and flag a failure. Any other
                                // combination logs nothing and leaves bErro false.
                                if (Retorno.SituacaoProcessamento == SituacaoProcessamento.Item2)
                                {
                                    String Msg = "Retorno do EDIWS método \"Enviar\" paramêtros("+ nfse.grupo + "," + nfse.empresa + "," + nfse.filial + "," + nfse.unidade + "," + nfse.diferenciadornumero + "," + nfse.serie + "," + nfse.numero + "): " + Retorno.Mensagem;
                                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarNFSE", Msg, null, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ROTINA_PROCESSAMENTO_DOCUMENTO_ELETRONICO, this.ToString() + ".ProcessarNFSE", Msg, (int)nfse.codigousuario, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                    bErro = true;
                                }
                                else if ( Retorno.SituacaoNFSe == Repositorio.Services.WS.NFSe.SituacaoArquivo.Item2)
                                {
                                    String Msg = "Retorno do EDIWS método \"Enviar\" paramêtros(" + nfse.grupo + "," + nfse.empresa + "," + nfse.filial + "," + nfse.unidade + "," + nfse.diferenciadornumero + "," + nfse.serie + "," + nfse.numero + "): " + Retorno.Mensagem;
                                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarNFSE", Msg, null, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ROTINA_PROCESSAMENTO_DOCUMENTO_ELETRONICO, this.ToString() + ".ProcessarNFSE", Msg, (int)nfse.codigousuario, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                    bErro = true;
                                }
                                else if (Retorno.SituacaoProcessamento == SituacaoProcessamento.Item0 && Retorno.SituacaoNFSe == SituacaoArquivo.Item0)
                                {
                                    // Looks the invoice up again after Enviar to decide on the
                                    // code it holds now, rather than the code it held before the
                                    // call.
                                    notafiscalservico nfseAtualizada = NotaFiscalServicoRepositorio.Find(new object[] { nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero });
                                    if (nfseAtualizada != null)
                                    {
                                        // When the invoice now holds code 1, the return is fetched
                                        // straight away instead of waiting for a later batch.
                                        if (nfseAtualizada.situacaonfse == 1)
                                        {
                                            RetornoNFSe RetornoSegundaTentativa = NFSe.ProcessarRetornoNFSe(nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                            // This follow-up call logs an Item0 or Item2 status
                                            // but does not set bErro, so it alone does not count
                                            // as a failed attempt.
                                            if (RetornoSegundaTentativa.SituacaoNFSe == SituacaoArquivo.Item0 || RetornoSegundaTentativa.SituacaoNFSe == SituacaoArquivo.Item2)
                                            {
                                                String Msg = "Retorno do EDIWS método \"ProcessarRetornoNFSe\" paramêtros("+ nfse.grupo + "," + nfse.empresa + "," + nfse.filial + "," + nfse.unidade + "," + nfse.diferenciadornumero + "," + nfse.serie + "," + nfse.numero + "): " + RetornoSegundaTentativa.Mensagem;
                                                plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarNFSE", Msg, null, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ROTINA_PROCESSAMENTO_DOCUMENTO_ELETRONICO, this.ToString() + ".ProcessarNFSE", Msg, (int)nfse.codigousuario, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Catches errors from the proxy call and from the logging above.
                                // The exception goes to both logs and counts as a failed attempt,
                                // and the loop continues with the next invoice.
                                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNFSE", null, null, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ROTINA_PROCESSAMENTO_DOCUMENTO_ELETRONICO, this.ToString() + ".ProcessarNFSE", e, (int)nfse.codigousuario, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                bErro = true;
                            }
                        }

                        // Code 1 invoices only have their return fetched; no Enviar call is made
                        // for them.
                        if (nfse.situacaonfse == 1) // método processar
                        {
                            Repositorio.Services.WS.NFSe.NFSe NFSe = new Repositorio.Services.WS.NFSe.NFSe();
                            NFSe.Url = cUrlWebService + "DrateVio/EDIWS/NFSe.asmx";
                            try
                            {
                                RetornoNFSe Retorno = NFSe.ProcessarRetornoNFSe(nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                // In this branch, invoice status Item0 or Item2 is treated as a
                                // failure and counts toward the attempt counter.
                                if (Retorno.SituacaoNFSe == SituacaoArquivo.Item0 || Retorno.SituacaoNFSe == SituacaoArquivo.Item2)
                                {
                                    String Msg = "Retorno do EDIWS método \"ProcessarRetornoNFSe\" paramêtros("+ nfse.grupo + "," + nfse.empresa + "," + nfse.filial + "," + nfse.unidade + "," + nfse.diferenciadornumero + "," + nfse.serie + "," + nfse.numero + "): " + Retorno.Mensagem;
                                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarNFSE", Msg, null, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ROTINA_PROCESSAMENTO_DOCUMENTO_ELETRONICO, this.ToString() + ".ProcessarNFSE", Msg, (int)nfse.codigousuario, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                    bErro = true;
                                }
                            }
                            catch (Exception e)
                            {
                                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNFSE", null, null, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ROTINA_PROCESSAMENTO_DOCUMENTO_ELETRONICO, this.ToString() + ".ProcessarNFSE", e, (int)nfse.codigousuario, 10, nfse.grupo, nfse.empresa, nfse.filial, nfse.unidade, nfse.diferenciadornumero, nfse.serie, nfse.numero);
                                bErro = true;
                            }
                        }

                        // Called once per invoice, whatever its code; it writes only when bErro is
                        // true.
                        RegistraQtdDeTentativasNfse(bErro, pTransacao, plog, nfse);
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the repository or configuration setup throws, or when an error
                // escapes the per-invoice handlers. The rest of the batch is abandoned.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ProcessarNFSE", ex, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Enumerates a ToList copy so that removing entries from the live list does not break the
        /// enumeration. Finished threads are always removed. Running threads are removed only after
        /// bNonStop is false, and then only once they end. plog may be null, which happens on the
        /// shutdown call.
        /// </summary>
        private void RemoveThreadListaNFSe(LogIncluir plog)
        {
            try
            {
                foreach (ControleEmissao item in ControleExecucaoThreadNFSe.ToList())
                {
                    if (item.thrd.IsAlive != true)
                    {
                        if (plog != null)
                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadNFSe", item.processo, item.controle, null, null, null, null, null, null, null, null, "REMOVIDO");
                        ControleExecucaoThreadNFSe.Remove(item);

                    }
                    else if (bNonStop == false)
                    {
                        // Join has no timeout, so this blocks until that thread finishes on its
                        // own.
                        item.thrd.Join();
                        ControleExecucaoThreadNFSe.Remove(item);
                    }
                }
            }
            catch (Exception ex)
            {
                // With a null plog, an error here is dropped silently.
                if (plog != null)
                    plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThreadNFSe", (string)null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Does nothing when pErro is false. Otherwise it finds the invoice by its key, adds one to
        /// qtdtentativatransmissao (for example 2 becomes 3) and saves. A missing row is skipped
        /// without logging.
        /// </summary>
        private void RegistraQtdDeTentativasNfse(bool pErro, Transacao pTransacao, LogIncluir plog, notafiscalservico pNfse)
        {

            if (pErro == true)
            {

                documentoeletronicolote DocumentoEletronicoLote = new documentoeletronicolote();
                try
                {


                    using (notafiscalservicoRepositorio NotaFiscalServicoRepositorio = new notafiscalservicoRepositorio(pTransacao.getContext()))
                    {
                        notafiscalservico GetNota = NotaFiscalServicoRepositorio.Find(new object[] { pNfse.grupo, pNfse.empresa, pNfse.filial, pNfse.unidade, pNfse.diferenciadornumero, pNfse.serie, pNfse.numero });

                        if (GetNota != null)
                        {
                            GetNota.qtdtentativatransmissao = GetNota.qtdtentativatransmissao + 1;
                            // Names the single changed column before SaveAll so the update targets
                            // the counter.
                            NotaFiscalServicoRepositorio.Atualizar(GetNota, "qtdtentativatransmissao");
                            NotaFiscalServicoRepositorio.SaveAll();
                        }
                    }

                }
                catch (Exception ex)
                {
                    // A failed counter update is logged as a warning with an empty message and
                    // swallowed, so the caller's loop keeps going.
                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ProcessarNFSE", "", null, 10, pNfse.grupo, pNfse.empresa, pNfse.filial, pNfse.unidade, pNfse.diferenciadornumero, pNfse.serie, pNfse.numero);
                }
            }
        }

        /// <summary>
        /// Dispatcher loop: each pass opens its own Transacao and log, prunes finished threads,
        /// loads pending payments and starts worker threads. It sleeps between passes until
        /// bNonStop turns false or processarPEF is false.
        /// </summary>
        public void ExecutarProcedimentoPEF()
        {
            // Holds the "group.empresa.filial" key of the group currently being dispatched.
            string cGefu = "";
            try
            {
                while (bNonStop == true)
                {
                    // The context is disposed at the end of each pass; worker threads open their
                    // own and do not use this one.
                    using (Transacao pTransacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        pTransacao.SetProcedureLog(plog.GravaLog);

                        // Pruning before the scan lets a key whose thread has ended be started
                        // again in this same pass.
                        RemoveThreadListaPEF(plog);

                        using (pagamentoeletronicofreteRepositorio pagamentoEletronicoFreteRepositorio = new pagamentoeletronicofreteRepositorio(pTransacao.getContext()))
                        {
                            // The cutoff is DiaAnteriorProcessarDocumento days before now; for
                            // example, 3 looks back three days from the current time.
                            DateTime pDataParaConsulta = DateTime.Now.AddDays(ParametroSistema.DiaAnteriorProcessarDocumento * -1);
                            List<pagamentoeletronicofrete> pPEF = new List<pagamentoeletronicofrete>();
                            // Only payments with situation 5 are loaded.
                            int[] pListaSituacaoBuscada = new[] { 5 };

                            // When the flag is set, only the inclusion types in TipoInclusaoPEF
                            // are loaded; otherwise null is passed as the type list.
                            if (ParametroSistema.processarSomenteTipoInclusaoEspecifica)
                                pPEF = pagamentoEletronicoFreteRepositorio.BuscarPEFTipoInclusao(ParametroSistema.TipoInclusaoPEF, pListaSituacaoBuscada.ToList(), pDataParaConsulta);
                            else
                                pPEF = pagamentoEletronicoFreteRepositorio.BuscarPEFTipoInclusao((List<int>)null, pListaSituacaoBuscada.ToList(), pDataParaConsulta);  //CARREGAR TODOS OS TIPOS DE INCLUSAO PENDENTES TRANSMISSÃO


                            if (pPEF.Count() > 0)
                            {
                                // Each grouping carries its key fields along with the group itself
                                // (y), which becomes that thread's work list.
                                foreach (var item in pPEF.GroupBy(x => new { x.grupo, x.empresa, x.filial }).Select(y => new { Grupo = y.Key.grupo, Empresa = y.Key.empresa, Filial = y.Key.filial, y }))
                                {
                                    // For example, group 1, company 2, branch 3 gives the key
                                    // "1.2.3".
                                    cGefu = String.Format("{0}.{1}.{2}", item.Grupo, item.Empresa, item.Filial);

                                    // Allows at most one live thread per key. A key whose thread
                                    // is still running is skipped this pass, and its items are
                                    // picked up in a later pass if they are still pending.
                                    if (ControleExecucaoThreadPEF.Where(x => x.controle == cGefu).FirstOrDefault() == null)
                                    {
                                        ControleEmissao ce = new ControleEmissao();
                                        ce.processo = "PEF";
                                        ce.controle = cGefu;
                                        ce.dtexecucao = DateTime.Now;
                                        // The lambda captures this iteration's item; ToList runs
                                        // inside the new thread, so the group is enumerated there.
                                        ce.thrd = new Thread(() => ThreadPEF(item.Grupo, item.Empresa, item.Filial, item.y.ToList()));
                                        ce.thrd.Start();
                                        // The thread is already running when it is registered, so
                                        // the list can briefly lag behind the threads that exist.
                                        ControleExecucaoThreadPEF.Add(ce);
                                        plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadPEF", ce.processo, ce.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
                                    }
                                }
                            }
                        }
                    }


                    // With processarPEF false the loop runs exactly once. bNonStop stays true in
                    // that case, so the final prune below is skipped.
                    if (ParametroSistema.processarPEF == false)
                        break;


                    // The wait is worked out by BuscaTempoPadrao from the configured time and
                    // interval type.
                    if (bNonStop == true)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento, ParametroSistema.TipoIntervaloProcessamento));
                }

                // On shutdown, joins and removes all remaining PEF threads without a log, since
                // the pass's transaction is already disposed.
                if (bNonStop == false)
                    RemoveThreadListaPEF(null);
            }
            catch (Exception ex)
            {
                // Any exception stops the dispatcher loop for good and is written only to the
                // Windows event log.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Runs on a worker thread with its own transaction and log, because the dispatcher
        /// disposes its own context each pass. Exceptions are caught here so they never leave the
        /// thread, since an unhandled exception on a thread ends the .NET process.
        /// </summary>
        private void ThreadPEF(int pGrupo, int pEmpresa, int pFilial, List<pagamentoeletronicofrete> pPEF)
        {
            try
            {
                using (Transacao pTransacao = new Transacao())
                {
                    LogIncluir log = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                    pTransacao.SetProcedureLog(log.GravaLog);

                    ProcessarPEF(pGrupo, pEmpresa, pFilial, pPEF, pTransacao, log);
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

    }
}
