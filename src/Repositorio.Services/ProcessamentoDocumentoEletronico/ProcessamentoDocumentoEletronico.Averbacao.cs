/*
 * Runs insurance endorsement (averbação) sending for a batch of averbacaoseguro records.
 * ThreadAverbacao is the thread entry: it opens a Transacao, binds a LogIncluir to that
 * transaction's context and passes both to the public ProcessarAverbacao. That method loads the
 * company configuration once and sends each record through the private overload. The overload runs
 * three guarded stages: a retry-code gate, a manifest-composition gate and the web service call.
 * Every repository and the logger share the one transaction context. Any stage that fails or
 * blocks the send adds one to the record's attempt counter through
 * RegistraQtdDeTentativasAverbacao. RemoveThreadListaAverbacao separately prunes the shared
 * ControleExecucaoThreadAverbacao list of worker threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.Entidades.Repositorios;
using Repositorio.DAL.Repositorios;
using Repositorio.Util;
using Repositorio.DAL.Contexto;
using Repositorio.Services.Averbacao;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using REP_ENT = Repositorio.Entidades.Repositorios;
using REP_DAL = Repositorio.DAL.Repositorios;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        #region Averbacao

        /// <summary>
        ///     Metodo utilizado para efetuar chamada via thread.
        /// </summary>
        /// <param name="pEmpresa">Código de empresa a ser processado.</param>
        /// <param name="pFilial">Código de filial a ser processado.</param>
        private void ThreadAverbacao(int pGrupo, int pEmpresa, int pFilial, List<string> plstReprocessar, List<averbacaoseguro> pAverbacao)
        {
            // Exceptions that escape this block go to the Windows event log rather than to
            // LogIncluir, because the failure may have happened before the logger or transaction
            // existed.
            try
            {
                // Disposing the transaction ends the batch; every repository below is built from
                // its context, so configuration reads and attempt-counter updates for all records
                // share it.
                using (Transacao tran = new Transacao())
                {
                    // The logger is built on the same context as the transaction, so log rows are
                    // written through the context used for processing.
                    LogIncluir LogDestino = new LogIncluir(enuCodigoServico.Ava_E, EventoWindowsLog, EventoWindowsFonte, tran.getContext());

                    //Disponibiliza o método LogIncluir no objeto de transação, para ser usado por todos os contextos.
                    tran.SetProcedureLog(LogDestino.GravaLog);

                    // Runs the whole batch synchronously on this thread; the transaction stays
                    // open until every record has been handled.
                    ProcessarAverbacao(pGrupo, pEmpresa, pFilial, plstReprocessar, pAverbacao, tran, LogDestino);
                }
            }
            catch (Exception ex)
            {
                // No LogIncluir is available at this level, so the exception is written straight
                // to the event source configured for the service.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Can also be called directly with an existing transaction and logger, in which case the
        /// caller owns their lifetime.
        /// </summary>
        public void ProcessarAverbacao(int pGrupo, int pEmpresa, int pFilial, List<string> plstReprocessar, List<averbacaoseguro> pAverbacao, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                //Instancia webservice de Averbacao do Cliente
                Averbacao.Averbacao wsAverbacao = new Averbacao.Averbacao();
                // If Find returns null, this stays null, and reading its access key in the
                // per-record call throws; that call's inner catch logs the exception and counts it
                // as an attempt for each record.
                REP_ENT.empresa_configuracao Empresa_Configuracao = null;
                using (REP_DAL.empresa_configuracaoRepositorio empConfigRep = new REP_DAL.empresa_configuracaoRepositorio(pTransacao.getContext()))
                {
                    Empresa_Configuracao = empConfigRep.Find(pGrupo, pEmpresa);
                }

                // Records run one after another with the same web service instance and
                // configuration; exceptions in a record's stages are caught inside the overload,
                // so one failing record does not end the loop.
                foreach (var averbseg in pAverbacao)
                {
                    ProcessarAverbacao(averbseg, plstReprocessar, Empresa_Configuracao, wsAverbacao, pTransacao, plog);
                }
            }
            catch (System.Exception ex)
            {
                // Catches failures outside the per-record handling, such as the configuration
                // lookup; only group and company are logged because no single record is involved.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ExecutarAverbacaoCTe", null, null, 146, pGrupo, pEmpresa, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Each stage has its own try/catch, so a stage failure is logged and flagged but does not
        /// skip the later stages; only the explicit gate returns stop processing early.
        /// </summary>
        private void ProcessarAverbacao(averbacaoseguro averbseg, List<string> lstReprocessar, REP_ENT.empresa_configuracao pEmpresa_configuracao, Averbacao.Averbacao pWsAverbacao, Transacao pTransacao, LogIncluir plog)
        {
            // Starts empty so every catch block can format the URL into its message even if the
            // failure happened before it was assigned.
            string cUrlAverbacao = "";
            // Set by any catch block or by an Error result from the web service; the final call
            // increments the attempt counter only when it is true.
            bool RegistroQtdDeTentativa = false;
            try
            {
                //INICIA OBTENCÃO DOS DADOS PARA A CHAMADA DO WEBSERVICE
                cUrlAverbacao = cUrlWebService + @"DrateVio/EDIWS/Averbacao.asmx";

                #region ValidaCodigosReprocessarWsAverbacao

                // Retry gate: applies only to records in situacao 3 that already hold a return
                // XML; other records go straight to the next stage.
                try
                {
                    //Caso seja um envio de averbação
                    if (averbseg.situacao == 3 &&
                        !string.IsNullOrEmpty(averbseg.xmlretorno))
                    {
                        // Holds the last error code examined, so the refusal message names it when
                        // no match is found.
                        string cCodigoEnvioAnterior = string.Empty;
                        bool bEncontrouCodigoReprocessar = false;

                        //Caso não tenha códigos configurados para reenvio, saí do metodo, e não efetua o envio da averbação
                        if (lstReprocessar.Count() == 0)
                        {
                            // With no retry codes configured, every record in this situation is
                            // refused, whatever error it previously returned.
                            string cMensagem = "Documento em situação de erro, não existem códigos configurados para efetuar nova tentativa, averbação interrompida.";
                            plog.GravarLog(enuTipoLog.Information, ToString() + ".ProcessarAverbacao.VerificarCodigoEnvioAnterior", cMensagem, null, 146, averbseg.grupo, averbseg.empresa, null, null, null, null, averbseg.sequencia);

                            //Atualiza a qtd de tentativas desta averbação.
                            RegistraQtdDeTentativasAverbacao(true, pTransacao, plog, averbseg);
                            // Early returns call the counter update themselves with true, because
                            // returning skips the update at the end of the method.
                            return;
                        }

                        //Pega o padrão de código do erro, existente no xml de retorno do averbseg
                        string pstrPadraoObtemCodigo = "<ERRODETALHE>.*?<CODIGO>(.*?)</CODIGO>.*?</ERRODETALHE>";

                        //Habilita um arquivo xml real para rodar o Regex;
                        averbseg.xmlretorno = averbseg.xmlretorno.Replace("\r", "");
                        // The pattern uses '.' without Singleline, and '.' does not match
                        // newlines, so tags split across lines would never match; removing CR and
                        // LF lets the pattern span the whole error block.
                        averbseg.xmlretorno = averbseg.xmlretorno.Replace("\n", "");

                        //Obtém a lista de códigos encontrados no xml
                        var regras = System.Text.RegularExpressions.Regex.Match(averbseg.xmlretorno, pstrPadraoObtemCodigo, System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                        //Percorre os códigos encontrados no xml retorno
                        while (regras.Success)
                        {
                            //Atribui o código encontrado
                            cCodigoEnvioAnterior = regras.Groups[1].Value;

                            //Verifica se o código existe na lista de códigos para reprocessar, caso exista, efetua o envio.
                            if (lstReprocessar.Contains(cCodigoEnvioAnterior))
                            {
                                // The first code found in the list allows the send. Example:
                                // return XML with codes X then Y and list {Y}: X is skipped,
                                // NextMatch finds Y, and the record is sent. With list {Z}, the
                                // loop ends with the code set to Y.
                                bEncontrouCodigoReprocessar = true;
                                break;
                            }
                            regras = regras.NextMatch();
                        }

                        //Caso não tenha encontrado nenhum código que existe na lista de códigos para reprocessar, sai do metodo, não efetua o envio da averbação.
                        if (!bEncontrouCodigoReprocessar)
                        {
                            // Reached when no ERRODETALHE code matched the list; the message
                            // reports the last code checked.
                            string cMensagem = string.Format("Documento em situação de erro código {0}, este código não está configurar para efetuar nova tentativa, averbação interrompida."
                                                           , cCodigoEnvioAnterior);

                            plog.GravarLog(enuTipoLog.Information, ToString() + ".ProcessarAverbacao.VerificarCodigoEnvioAnterior", cMensagem, null, 146, averbseg.grupo, averbseg.empresa, null, null, null, null, averbseg.sequencia);

                            //Atualiza a qtd de tentativas desta averbação.
                            RegistraQtdDeTentativasAverbacao(true, pTransacao, plog, averbseg);
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    //Caso ocorra erro gera log
                    var cMensagem = String.Format("UrlWebService: {0}."
                                                , cUrlAverbacao);

                    plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarAverbacao.VerificarCodigoEnvioAnterior", cMensagem, null, 146, averbseg.grupo, averbseg.empresa, null, null, null, null, averbseg.sequencia, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);

                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.AverbarDocumentoPosEmissao, ToString() + ".ProcessarAverbacao.VerificarCodigoEnvioAnterior", cMensagem, (int)averbseg.usuarioemissor,
                                                      averbseg.tipodocumento, averbseg.grupo, averbseg.empresa, averbseg.filialdocumento, averbseg.unidadedocumento, averbseg.diferenciadornumerodocumento, averbseg.seriedocumento, averbseg.numerodocumento, averbseg.cnpjcpfcodigoemissordocumento, averbseg.dtemissaodocumento);

                    // A failure while checking retry codes is only flagged: processing continues
                    // to the composition gate and the web service call.
                    RegistroQtdDeTentativa = true;
                }

                #endregion

                #region ValidaDocumentoComposicao
                // Composition gate: a document type listed below is not endorsed for evento 1 when
                // it already appears in a manifest composition.
                try
                {
                    // tipodocumento.Value throws when the type is null; that exception is caught
                    // below and flagged, and the send still proceeds.
                    if (averbseg.evento == 1 &&
                        new List<int> { 6, 8, 10, 142 }.Contains(averbseg.tipodocumento.Value))
                    {
                        //Verifica se o documento que quer ser averbado não foi manifestado (MDF-e),
                        //caso esteja manifestado não efetua a averbação.
                        using (var mdfeComposicaoRep = new manifesto_composicaoRepositorio(pTransacao.getContext()))
                        {
                            // Matches on every key field of the document; a single composition row
                            // is enough to block the endorsement.
                            var manifestoComposicao = mdfeComposicaoRep.Get(x => x.tipodocumento == averbseg.tipodocumento &&
                                                                                 x.grupo == averbseg.grupo &&
                                                                                 x.empresa == averbseg.empresa &&
                                                                                 x.filialdocumento == averbseg.filialdocumento &&
                                                                                 x.unidadedocumento == averbseg.unidadedocumento &&
                                                                                 x.diferenciadornumerodocumento == averbseg.diferenciadornumerodocumento &&
                                                                                 x.seriedocumento == averbseg.seriedocumento &&
                                                                                 x.numerodocumento == averbseg.numerodocumento)
                                                                     .FirstOrDefault();

                            if (manifestoComposicao != null)
                            {
                                // The manifest number is included so the log shows which manifest
                                // holds the document.
                                var retorno = string.Format("Documento manifestado (manifesto número: {0}) não será averbado, Averbação seguro grupo: {1}, empresa: {2}, sequencia: {3}.", manifestoComposicao.numero, averbseg.grupo, averbseg.empresa, averbseg.sequencia);

                                plog.GravarLog(enuTipoLog.Information, ToString() + ".ProcessarAverbacao.VerificarDocumentoComposicao", retorno, null, 146, averbseg.grupo, averbseg.empresa, null, null, null, null, averbseg.sequencia);

                                //Atualiza a qtd de tentativas desta averbação.
                                RegistraQtdDeTentativasAverbacao(true, pTransacao, plog, averbseg);
                                // Blocked documents still count as an attempt, so the attempt
                                // counter grows each time the record is picked up again.
                                return;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    //Caso ocorra erro gera log
                    var cMensagem = String.Format("UrlWebService: {0},"
                                                , cUrlAverbacao);

                    plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarAverbacao.VerificarDocumentoComposicao", cMensagem, null, 146, averbseg.grupo, averbseg.empresa, null, null, null, null, averbseg.sequencia, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);

                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.AverbarDocumentoPosEmissao, ToString() + ".ProcessarAverbacao.VerificarDocumentoComposicao", cMensagem, (int)averbseg.usuarioemissor,
                                                      averbseg.tipodocumento, averbseg.grupo, averbseg.empresa, averbseg.filialdocumento, averbseg.unidadedocumento, averbseg.diferenciadornumerodocumento, averbseg.seriedocumento, averbseg.numerodocumento, averbseg.cnpjcpfcodigoemissordocumento, averbseg.dtemissaodocumento);

                    // As in the retry gate, a failed check does not prevent the web service call
                    // that follows.
                    RegistroQtdDeTentativa = true;
                }
                #endregion

                #region ChamarWebServiceAverbacao

                // Send stage: the result object decides whether anything is logged and whether the
                // attempt counts as failed.
                try
                {
                    // Only the access key and the record's group, company and sequence are passed;
                    // the remaining document data is not sent from here.
                    Averbacao.Averbacao.retornoaverbardocumento rRetornoWs = pWsAverbacao.AverbarDocumento(cUrlAverbacao
                                                                                                         , pEmpresa_configuracao.chaveacessowebservicedocumentoeletronico
                                                                                                         , averbseg.grupo
                                                                                                         , averbseg.empresa
                                                                                                         , averbseg.sequencia);
                    //Caso seja necessário gravar log, grava.
                    if (rRetornoWs.gravarlog)
                    {
                        // The log type, routine and message all come from the service result, so
                        // its classification is recorded unchanged.
                        plog.GravarLog(rRetornoWs.tipolog, rRetornoWs.rotina, rRetornoWs.mensagem, null, 146, averbseg.grupo, averbseg.empresa, null, null, null, null, averbseg.sequencia);

                        //Caso seja um erro, gravo o log também no controle sincrono de documento
                        if (rRetornoWs.tipolog == enuTipoLog.Warning || rRetornoWs.tipolog == enuTipoLog.Error)
                        {
                            // Warnings and errors are also written to the automatic-issuance
                            // document log so they appear against the document itself.
                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.AverbarDocumentoPosEmissao, rRetornoWs.rotina, rRetornoWs.mensagem, (int)averbseg.usuarioemissor,
                                                              averbseg.tipodocumento, averbseg.grupo, averbseg.empresa, averbseg.filialdocumento, averbseg.unidadedocumento, averbseg.diferenciadornumerodocumento, averbseg.seriedocumento, averbseg.numerodocumento, averbseg.cnpjcpfcodigoemissordocumento, averbseg.dtemissaodocumento);
                        }
                        // Only Error counts as a failed attempt; a Warning is logged but leaves
                        // the flag untouched, and when gravarlog is false nothing is logged or
                        // counted.
                        if (rRetornoWs.tipolog == enuTipoLog.Error)
                        {
                            RegistroQtdDeTentativa = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    //Caso ocorra erro gera log
                    var cMensagem = String.Format("UrlWebService: {0},"
                                                , cUrlAverbacao);

                    plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarAverbacao.ChamarWebServiceAverbacao", cMensagem, null, 146, averbseg.grupo, averbseg.empresa, null, null, null, null, averbseg.sequencia, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);

                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.AverbarDocumentoPosEmissao, ToString() + ".ProcessarAverbacao.ChamarWebServiceAverbacao", cMensagem, (int)averbseg.usuarioemissor,
                                                      averbseg.tipodocumento, averbseg.grupo, averbseg.empresa, averbseg.filialdocumento, averbseg.unidadedocumento, averbseg.diferenciadornumerodocumento, averbseg.seriedocumento, averbseg.numerodocumento, averbseg.cnpjcpfcodigoemissordocumento, averbseg.dtemissaodocumento);

                    // Exceptions from the call itself, including a null configuration, count as a
                    // failed attempt.
                    RegistroQtdDeTentativa = true;
                }

                #endregion
            }
            catch (Exception ex)
            {
                //Caso ocorra erro gera log
                var cMensagem = String.Format("UrlWebService: {0},"
                                            , cUrlAverbacao);

                // Outer catch for anything not covered by the stage-level handlers, such as
                // building the URL.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarAverbacao", cMensagem, null, 146, averbseg.grupo, averbseg.empresa, null, null, null, null, averbseg.sequencia, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);

                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.AverbarDocumentoPosEmissao, ToString() + ".ProcessarAverbacao", cMensagem, (int)averbseg.usuarioemissor,
                                                  averbseg.tipodocumento, averbseg.grupo, averbseg.empresa, averbseg.filialdocumento, averbseg.unidadedocumento, averbseg.diferenciadornumerodocumento, averbseg.seriedocumento, averbseg.numerodocumento, averbseg.cnpjcpfcodigoemissordocumento, averbseg.dtemissaodocumento);

                // After this, the counter update below runs with the flag as set, once per record
                // that reaches the end of the method.
                RegistroQtdDeTentativa = true;
            }

            //Atualiza a qtd de tentativas desta averbação.
            RegistraQtdDeTentativasAverbacao(RegistroQtdDeTentativa, pTransacao, plog, averbseg);
        }

        /// <summary>
        /// Prunes the shared thread list; a null logger is accepted and simply disables logging
        /// here.
        /// </summary>
        private void RemoveThreadListaAverbacao(LogIncluir plog)
        {
            try
            {
                // Iterates over a snapshot made by ToList so entries can be removed from the live
                // list inside the loop.
                foreach (ControleEmissao a in ControleExecucaoThreadAverbacao.ToList())
                {
                    // Finished threads are removed right away, whatever bNonStop is.
                    if (!a.thrd.IsAlive)
                    {
                        if (plog != null)
                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThreadAverbacao", a.processo, a.controle, null, null, null, null, null, null, null, null, "REMOVIDO");

                        ControleExecucaoThreadAverbacao.Remove(a);
                    }
                    else if (!bNonStop)
                    {
                        // When bNonStop is false, this call blocks until the live thread ends, so
                        // the list empties only after all running threads finish.
                        a.thrd.Join();
                        ControleExecucaoThreadAverbacao.Remove(a);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged without rethrowing, so entries not yet handled stay in
                // the list until the next call.
                if (plog != null)
                    plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThreadAverbacao", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Does nothing when pErro is false; otherwise adds one to the stored attempt counter of
        /// the record.
        /// </summary>
        private void RegistraQtdDeTentativasAverbacao(bool pErro, Transacao pTransacao, LogIncluir plog, averbacaoseguro pAverbseg)
        {
            if (pErro)
            {
                // This instance is replaced by the Find result below, which may be null when the
                // record no longer exists.
                averbacaoseguro averbseg = new averbacaoseguro();

                try
                {
                    using (var averbsegRep = new averbacaoseguroRepositorio(pTransacao.getContext()))
                    {
                        // Reloads the record by its key through the transaction context instead of
                        // updating the passed instance, so the increment applies to the stored
                        // value.
                        averbseg = averbsegRep.Find(pAverbseg.grupo, pAverbseg.empresa, pAverbseg.sequencia);

                        // A record that no longer exists is skipped silently, with no log.
                        if (averbseg != null)
                        {
                            averbseg.qtdtentativatransmissao = averbseg.qtdtentativatransmissao + 1;
                            // Only the counter property is named for the update, so other fields
                            // are not written by this call.
                            averbsegRep.Atualizar(averbseg, nameof(averbseg.qtdtentativatransmissao));
                            // Saves right away, so each counted attempt is persisted per record
                            // rather than at the end of the batch.
                            averbsegRep.SaveAll();
                        }
                    }
                }
                catch (Exception)
                {
                    // A failure here is logged only as a warning with an empty message and without
                    // the exception, under the retry-gate routine name, whichever stage requested
                    // the update.
                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarAverbacao.VerificarCodigoEnvioAnterior", "", null, 146, pAverbseg.grupo, pAverbseg.empresa, null, null, null, null, pAverbseg.sequencia);
                }
            }
        }

        #endregion
    }
}
