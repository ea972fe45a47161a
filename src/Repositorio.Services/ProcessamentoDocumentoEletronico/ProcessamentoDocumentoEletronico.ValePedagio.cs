/*
 * Sends toll vouchers and electronic document batches to external SOAP web services and records
 * the results in the database and logs. ProcessarValePedagio walks the queued generation rows,
 * looks up each voucher in the transaction's context, transmits the ones still marked
 * UmaTentativa, and then either closes the queue row or counts a failed attempt, stopping retries
 * at three. processarLote submits one batch with the company's web service access key, logs the
 * reply and, when the reply is accepted, rereads the batch and passes it to
 * processarRetornoEnvioLote if it is marked EnviadoSucesso. RemoveThreadListaValePedagio prunes
 * finished worker threads from the shared ControleExecucaoThreadValePedagio list, and joins
 * running ones when bNonStop is false. Most failures are written through LogIncluir instead of
 * being thrown.
 */
using Newtonsoft.Json;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        #region VALE PEDÁGIO


        /// <summary>
        /// Each element of pValePedagio is handled on its own: an exception for one voucher is
        /// logged inside the loop and processing moves on to the next. Only errors outside the
        /// loop, such as building the web service client or the repository, reach the outer catch
        /// and end the whole run. All repositories are built on pTransacao's context, so every save
        /// goes through that transaction.
        /// </summary>
        public void ProcessarValePedagio(int pGrupo, int pEmpresa, int pFilial,
          List<gerardocumentoautomatico_valepedagio> pValePedagio, Transacao pTransacao, LogIncluir plog)
        {
            // Holds the last message written to the log; it is reused across iterations and is not
            // returned to the caller.
            string retorno = "";
            try
            {
                using (global::Services.WS.ValePedagio.ValePedagio vps = new global::Services.WS.ValePedagio.ValePedagio())
                {
                    // The service address is cUrlWebService with a fixed path appended, so
                    // cUrlWebService must already end with a path separator.
                    vps.Url = cUrlWebService + "DrateVio/EDIWS/IntegracaoValePedagio.asmx";
                    // The SOAP client timeout is in milliseconds, so 300000 allows each call up to
                    // five minutes.
                    vps.Timeout = 300000;

                    using (valepedagioRepositorio _valepedagioRepositorio = new valepedagioRepositorio(pTransacao.getContext()))
                    {
                        foreach (var item in pValePedagio)
                        {
                            // Reset for every voucher so that one failure does not add to the
                            // retry counter of later vouchers; the second try block below reads
                            // it.
                            var RegErro = false;
                            try
                            {
                                var vpedagio = _valepedagioRepositorio.Find(item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadorsequencia, (int)item.sequenciadocumento);
                                if (vpedagio == null)
                                {

                                    // A missing voucher is logged as Error and skipped with
                                    // continue, which also bypasses the retry counter, so the
                                    // queue row is left unchanged.
                                    retorno = "Processo Abortado! Vale pedágio não encontrado.";
                                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, ToString() + ".ProcessarValePedagio", retorno, null, 76, item.grupo, item.empresa,item.filial, item.unidade, item.diferenciadorsequencia, null, item.sequenciadocumento, null);
                                    continue;
                                }

                                // Only a voucher whose situacaointerno equals UmaTentativa is
                                // transmitted. Any other state closes the queue row as Concluido
                                // without calling the service.
                                if (vpedagio.situacaointerno != (int)Repositorio.Services.WS.ValePedagio.SituacaoProcessamentoValePedagio.UmaTentativa)
                                {
                                    using (gerardocumentoautomatico_valepedagioRepositorio _gvalepedagioRepositorio = new gerardocumentoautomatico_valepedagioRepositorio(pTransacao.getContext()))
                                    {
                                        // The queue row is keyed by its own sequencia plus the
                                        // company and document keys. If it is not found, nothing
                                        // is updated and the loop still continues.
                                        var itemGerar = _gvalepedagioRepositorio.Find(item.sequencia, item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadorsequencia, (int)item.sequenciadocumento);
                                        if (itemGerar != null)
                                        {
                                            itemGerar.situacao = (int)SituacaoGerardocumentoautomatico.Concluido;
                                            // Only the situacao column is named for the update,
                                            // and SaveAll writes it straight away, before the next
                                            // voucher is handled.
                                            _gvalepedagioRepositorio.Atualizar(itemGerar, "situacao");
                                            _gvalepedagioRepositorio.SaveAll();
                                        }
                                    }

                                    continue;
                                }


                                // Exceptions thrown by the remote call, such as timeouts, land in
                                // the catch below and count as a failed attempt.
                                var retornoVp = vps.Transmitir(item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadorsequencia, (int)item.sequenciadocumento);
                                // The two enum values are compared as integers because they come
                                // from different types. In this branch the message is logged as
                                // Error and the queue row is closed as Concluido, so RegErro stays
                                // false and no attempt is counted.
                                if ((int)retornoVp.SituacaoEnvio == (int)Repositorio.Services.WS.ValePedagio.SituacaoEnvio.Erro)
                                {
                                    retorno = retornoVp.MensagemCompleta;

                                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, ToString() + ".ProcessarValePedagio", retorno, null, 76, item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadorsequencia, null, item.sequenciadocumento, null);

                                    using (gerardocumentoautomatico_valepedagioRepositorio _gvalepedagioRepositorio = new gerardocumentoautomatico_valepedagioRepositorio(pTransacao.getContext()))
                                    {
                                        var itemGerar = _gvalepedagioRepositorio.Find(item.sequencia, item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadorsequencia, (int)item.sequenciadocumento);
                                        itemGerar.situacao = (int)SituacaoGerardocumentoautomatico.Concluido;
                                        _gvalepedagioRepositorio.Atualizar(itemGerar, "situacao");
                                        _gvalepedagioRepositorio.SaveAll();
                                    }
                                }
                                else
                                {
                                    // Any other status sets RegErro, so the attempt counter below
                                    // is incremented. The message also goes to the
                                    // automatic-document log under the ValePedagio document type.
                                    RegErro = true;
                                    retorno = retornoVp.MensagemCompleta;
                                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Pendencia, ToString() + ".ProcessarValePedagio", retorno, null, 76, item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadorsequencia, null, item.sequenciadocumento, null);


                                    plog.GravarLogDocumentoAutomatico((int)Repositorio.Services.Maintenance.Enums.enuTipoDocumentoAutomatico.ValePedagio, ParametroSistema.CodigoServico, 0,
                                        Repositorio.Services.Maintenance.Enums.enuRotinaEmissaoAutomatica.ProcessarValePedagio, ToString() + ".ProcessarValePedagio", retorno, 1, 76, item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadorsequencia, null, item.sequenciadocumento);



                                }

                            }
                            catch (Exception r)
                            {
                                // An exception while handling the voucher also counts as an
                                // attempt. The full exception is logged together with the Windows
                                // event log name and source.
                                RegErro = true;
                                plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Pendencia,
                                    ToString() + ".ProcessarValePedagio", null, null, 76, item.grupo, item.empresa,
                                     item.filial, item.unidade, item.diferenciadorsequencia, null, item.sequencia, null, null, null, null, r, EventoWindowsLog,
                                                  EventoWindowsFonte);



                                plog.GravarLogDocumentoAutomatico((int)Repositorio.Services.Maintenance.Enums.enuTipoDocumentoAutomatico.ValePedagio, ParametroSistema.CodigoServico, 0,
                                    Repositorio.Services.Maintenance.Enums.enuRotinaEmissaoAutomatica.ProcessarValePedagio, ToString() + ".ProcessarValePedagio", r, 1, 76, item.grupo, item.empresa,
                                    item.filial, item.unidade, item.diferenciadorsequencia, null, item.sequenciadocumento);


                            }

                            // Runs in its own try so that a failure while saving the counter is
                            // logged without stopping the loop over the remaining vouchers.
                            try
                            {
                                if (RegErro)
                                {
                                    using (gerardocumentoautomatico_valepedagioRepositorio _gvalepedagioRepositorio = new gerardocumentoautomatico_valepedagioRepositorio(pTransacao.getContext()))
                                    {
                                        var itemGerar = _gvalepedagioRepositorio.Find(item.sequencia, item.grupo, item.empresa, item.filial, item.unidade, item.diferenciadorsequencia, (int)item.sequenciadocumento);
                                        // Worked example: a row at 2 attempts goes to 3, reaches
                                        // the limit, and is saved as TentativaExcedida. A row at 0
                                        // goes to 1, and only tentativatransmitir is saved.
                                        itemGerar.tentativatransmitir = itemGerar.tentativatransmitir + 1;
                                        if (itemGerar.tentativatransmitir >= 3)
                                        {
                                            itemGerar.situacao = (int)SituacaoGerardocumentoautomatico.TentativaExcedida;

                                            _gvalepedagioRepositorio.Atualizar(itemGerar, "tentativatransmitir", "situacao");
                                        }
                                        else
                                        {
                                            _gvalepedagioRepositorio.Atualizar(itemGerar, "tentativatransmitir");
                                        }
                                        _gvalepedagioRepositorio.SaveAll();
                                    }
                                }

                            }
                            catch (Exception re)
                            {
                                plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Pendencia,
                                    ToString() + ".ProcessarValePedagio", null, null, 76, item.grupo, item.empresa,
                                     item.filial, item.unidade, item.diferenciadorsequencia, null, item.sequencia, null, null, null, null, re, EventoWindowsLog,
                                                  EventoWindowsFonte);

                                plog.GravarLogDocumentoAutomatico((int)Repositorio.Services.Maintenance.Enums.enuTipoDocumentoAutomatico.ValePedagio, ParametroSistema.CodigoServico, 0,
                                    Repositorio.Services.Maintenance.Enums.enuRotinaEmissaoAutomatica.ProcessarValePedagio, ToString() + ".ProcessarValePedagio", re, 1, 76, item.grupo, item.empresa,
                                    item.filial, item.unidade, item.diferenciadorsequencia, null, item.sequencia);
                            }
                        }
                    }
                }


            }
            catch (Exception r)
            {
                plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, ToString() + ".ProcessarValePedagio",
                    r, true, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        #endregion

        #region Metodo Thread

        /// <summary>
        /// Removes worker threads that have finished from ControleExecucaoThreadValePedagio. A null
        /// plog is allowed and only suppresses logging.
        /// </summary>
        private void RemoveThreadListaValePedagio(LogIncluir plog)
        {
            try
            {
                // Iterates over a ToList snapshot because Remove is called on the live list inside
                // the loop, and List<T> throws if it is changed during its own enumeration.
                foreach (var controleExecucaoThread in ControleExecucaoThreadValePedagio.ToList())
                {
                    //Se a Thread Já Rodou então remove a mesma.
                    if (!controleExecucaoThread.thrd.IsAlive)
                    {
                        if (plog != null)
                        {
                            // Debug record of the removal, tagged with the entry's processo and
                            // controle values and the text REMOVIDO.
                            plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Debug,
                          "ControleExecucaoThreadValePedagio", controleExecucaoThread.processo, controleExecucaoThread.controle, null, null, null, null, null,
                           null, null, null, "REMOVIDO", null);
                        }

                        ControleExecucaoThreadValePedagio.Remove(controleExecucaoThread);

                    }
                    else
                    {
                        // When bNonStop is false, the caller blocks on Join until each running
                        // thread ends, so every thread in the snapshot is gone from the list when
                        // the method returns. When it is true, live threads stay in the list.
                        if (!bNonStop)
                        {
                            //espera a thread terminar, se você não usar isso a thread continua rodando separada e a sua chamada é finalizada.
                            controleExecucaoThread.thrd.Join();

                            //remove a thread.
                            ControleExecucaoThreadValePedagio.Remove(controleExecucaoThread);
                        }
                    }
                }


            }
            catch (Exception r)
            {
                if (plog != null)
                {
                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error,
                 "ControleExecucaoThreadValePedagio", null, null, null, null, null, null, null, null,
                                            null, null, null, null, null, null, r, EventoWindowsLog,
                                             EventoWindowsFonte);
                }



            }
        }
        #endregion


        #region Processar Lote




        /// <summary>
        /// Returns the service's message only when a type 143 batch is accepted or when the batch
        /// is rejected. Every other path returns null: missing company configuration, an accepted
        /// batch of another type, or an exception. Callers therefore cannot tell those outcomes
        /// apart by the return value.
        /// </summary>
        private string processarLote(documentoeletronicolote DocEle, Transacao pTransacao, LogIncluir plog)
        {
            // Starts true so that an exception thrown before the status check is counted as a
            // failed attempt at the end of the method.
            bool RegErro = true;
            Repositorio.Services.WS.Drateviovirtual2.DrateVioVirtual2 wsov = new Repositorio.Services.WS.Drateviovirtual2.DrateVioVirtual2();

            wsov.Url = cUrlWebService + "DrateVio/EDIWS/DrateVioVirtual2.asmx";
            // In milliseconds, so the batch call may take up to ten minutes.
            wsov.Timeout = 600000;

            // Looked up before the try block. When it is missing, a Pendencia entry is logged and
            // null is returned without registering an attempt.
            empresa_configuracao confEmp = new empresa_configuracaoRepositorio(pTransacao.getContext()).Find(DocEle.grupo, DocEle.empresa);
            if (confEmp == null)
            {
                var msg = $"Grupo: {DocEle.grupo}, Empresa: {DocEle.empresa} não possui configuração definida.";
                plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Pendencia, ToString() + ".processarLote", msg, null, null, null, null, null, null, null, null, null, null);

                return null;
            }

            documentoeletronicoloteRepositorio _documentoeletronicoloteRepositorio = new documentoeletronicoloteRepositorio(pTransacao.getContext());
            try
            {
                Repositorio.Services.WS.Drateviovirtual2.RetornoDrateVioVirtual2 rovcte = new Repositorio.Services.WS.Drateviovirtual2.RetornoDrateVioVirtual2();


                // Sends the company's access key together with the batch keys. The log messages
                // below print the key as *** instead of its value.
                rovcte = wsov.EnviarLoteDocumentoEletronicoLote(
                    confEmp.chaveacessowebservicedocumentoeletronico,
                    DocEle.grupo,
                    DocEle.empresa,
                    DocEle.uf,
                    DocEle.tipodocumento,
                    DocEle.numerolote
                );


                // Item1 and Item3 are both treated as accepted; any other status goes to the
                // rejected branch.
                if (rovcte.SituacaoProcessamento == Repositorio.Services.WS.Drateviovirtual2.SituacaoProcessamento.Item1 ||
                    rovcte.SituacaoProcessamento == Repositorio.Services.WS.Drateviovirtual2.SituacaoProcessamento.Item3)
                {
                    RegErro = false;

                    string msg = $"Retorno do EDIWS método \"EnviarLoteDocumentoEletronicoLote\" paramêtros" +
                                 $"(***,{DocEle.grupo},{DocEle.empresa},{DocEle.uf}," +
                                 $"{DocEle.tipodocumento},{DocEle.numerolote}): {Environment.NewLine}{rovcte.Mensagem}";

                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Debug, ToString() + ".processarLote",
                           msg, null, 158, DocEle.grupo, DocEle.empresa, DocEle.filial, DocEle.unidade,
                           null, DocEle.tipodocumento, DocEle.numerolote, DocEle.uf);



                    // A type 143 batch returns the service message right after the debug log,
                    // without rereading the batch or registering an attempt. The finally block
                    // still runs and disposes the client.
                    if (DocEle.tipodocumento == 143)
                    {
                        return rovcte.Mensagem;
                    }
                    documentoeletronicolote docEleLote = null;


                    // The batch is reread through a separate repository built from plog.GravaLog
                    // rather than from pTransacao's context. If several rows match, the first one
                    // is taken.
                    using (documentoeletronicoloteRepositorio _documentoeletronicoloteRepositorio1
                        = new documentoeletronicoloteRepositorio(plog.GravaLog))
                    {
                        docEleLote = _documentoeletronicoloteRepositorio1.Get(x => x.tipodocumento == DocEle.tipodocumento
                        && x.grupo == DocEle.grupo
                        && x.empresa == DocEle.empresa
                        && x.uf == DocEle.uf
                        && x.numerolote == DocEle.numerolote).ToList().FirstOrDefault();
                    }

                    if (docEleLote != null)
                    {
                        // Only a batch whose stored situacao is EnviadoSucesso goes on to
                        // processarRetornoEnvioLote, together with the company configuration.
                        if (docEleLote.situacao == (int)Repositorio.Services.ProcessamentoDocumentoEletronico.Enum.SituacaoLote.EnviadoSucesso)
                        {
                            processarRetornoEnvioLote(docEleLote, confEmp, pTransacao, plog, false);
                        }
                    }
                }
                else
                {
                    string msg = $"Retorno do EDIWS método \"EnviarLoteDocumentoEletronicoLote\" paramêtros" +
                                 $"(***,{DocEle.grupo},{DocEle.empresa},{DocEle.uf}," +
                                 $"{DocEle.tipodocumento},{DocEle.numerolote}): {Environment.NewLine}{rovcte.Mensagem}";
                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, ToString() + ".processarLote",
                           msg, null, 158, DocEle.grupo, DocEle.empresa, DocEle.filial, DocEle.unidade,
                          null, DocEle.tipodocumento, DocEle.numerolote, DocEle.uf);


                    // DocEle.usuario must have a value here, because reading Value on an empty
                    // nullable throws.
                    plog.GravarLogDocumentoAutomatico((int)Repositorio.Services.Maintenance.Enums.enuTipoDocumentoAutomatico.Lote,
                        ParametroSistema.CodigoServico, 0,
                        Repositorio.Services.Maintenance.Enums.enuRotinaEmissaoAutomatica.ProcessarDocumentoEletroncio,
                        ToString() + ".processarLote", msg, DocEle.usuario.Value, 158, DocEle.grupo,
                        DocEle.empresa, DocEle.filial, DocEle.unidade,
                        DocEle.tipodocumento,
                        null,
                        DocEle.numerolote,
                        DocEle.uf);


                    // The rejected branch registers the attempt here with RegErro true and then
                    // returns, so the call at the end of the method is not reached and the attempt
                    // is counted once.
                    RegistraQtdDeTentativas(RegErro, pTransacao, plog, DocEle);

                    return rovcte.Mensagem;
                }
            }
            catch (Exception lr)
            {

                string msg = $"Url WebService: {wsov.Url},";
                plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Pendencia, ToString() + ".processarLote",
                       msg, null, 158, DocEle.grupo, DocEle.empresa, DocEle.filial, DocEle.unidade,
                      null, DocEle.tipodocumento, DocEle.numerolote, DocEle.uf, null, null, null, lr, EventoWindowsLog,
                                        EventoWindowsFonte);


                // Same automatic-document record as the rejected branch, but the message holds
                // only the service URL, while the exception itself goes to the Pendencia log
                // above.
                plog.GravarLogDocumentoAutomatico((int)Repositorio.Services.Maintenance.Enums.enuTipoDocumentoAutomatico.Lote,
                    ParametroSistema.CodigoServico, 0,
                    Repositorio.Services.Maintenance.Enums.enuRotinaEmissaoAutomatica.ProcessarDocumentoEletroncio,
                    ToString() + ".processarLote", msg, DocEle.usuario.Value, 158, DocEle.grupo,
                    DocEle.empresa, DocEle.filial, DocEle.unidade,
                        DocEle.tipodocumento,
                        null,
                    DocEle.numerolote,
                    DocEle.uf);

            }
            finally
            {
                // Runs on every exit from the try block, returns included, so the client and the
                // local repository are disposed on all those paths.
                wsov.Dispose();
                _documentoeletronicoloteRepositorio.Dispose();
            }

            // Reached after an accepted batch of a type other than 143 (RegErro false) or after an
            // exception. RegErro is true if the throw came before the status check and false if it
            // came after it was cleared.
            RegistraQtdDeTentativas(RegErro, pTransacao, plog, DocEle);

            return null;
        }

        #endregion
    }

}
