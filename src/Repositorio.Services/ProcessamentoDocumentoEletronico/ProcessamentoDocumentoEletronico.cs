/*
 * Handles the return phase of electronic-document batch processing against the EDIWS web services,
 * whose addresses are built from the shared base cUrlWebService. processarRetornoEnvioLote asks
 * the service for the outcome of a batch by its delivery receipt and logs the batch-level message.
 * It then walks the stored document rows of that batch, logging each one, and for each accepted
 * CTe it triggers insurance endorsement through the Averbacao service. SincronizarLoteDocumento
 * queries a single document by its access key and logs an error when the service reports "ERRO".
 * Both methods dispose their service client in finally and finish by passing a failure flag to
 * RegistraQtdDeTentativas, which records the attempt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Repositorio.DAL;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using static Repositorio.Services.Averbacao.Averbacao;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
    public partial class ProcessamentoDocumentoEletronico
    {
        /// <summary>
        /// Needs docEleLote to already carry a delivery receipt number; without one it logs the
        /// problem, records a failed attempt and returns early. The bSleep parameter is not read in
        /// this method.
        /// </summary>
        private void processarRetornoEnvioLote(Repositorio.Entidades.Repositorios.documentoeletronicolote docEleLote, Repositorio.Entidades.Repositorios.empresa_configuracao empresa_configuracao, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog, bool bSleep = true)
        {
            // Only the catch block sets this to true, so the closing RegistraQtdDeTentativas call
            // reports a failure only when an exception escaped the work below.
            bool bRetornoTentativa = false;

            Repositorio.Services.WS.Drateviovirtual2.DrateVioVirtual2 EDIWS = new WS.Drateviovirtual2.DrateVioVirtual2();
            EDIWS.Url = cUrlWebService + "DrateVio/EDIWS/DrateVioVirtual2.asmx";
            // Timeout is in milliseconds: 600000 ms is a 10-minute wait for each call on this
            // client.
            EDIWS.Timeout = 600000;

            Repositorio.Services.Averbacao.Averbacao pAverbacao = new Averbacao.Averbacao();
            // The endorsement service shares the same base URL as the EDIWS client; it is only
            // called for accepted CTe documents further down.
            string pAverbacaoUrlWebService = cUrlWebService + "DrateVio/EDIWS/Averbacao.asmx";

            try
            {
                // This check guards the (long) casts of numeroreciboentrega below, which would
                // throw on a null receipt.
                if (docEleLote.numeroreciboentrega == null)
                {
                    string sMsgCancelar = "Não é possível consultar o retorno do Lote, número do recibo não informado.";

                    // Batch-level logs reuse document-shaped parameters: serie receives
                    // tipodocumento, the sequence number receives numerolote, and the CNPJ/CPF
                    // slot receives uf, with document type 158.
                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".processarRetornoEnvioLote", sMsgCancelar, pTipoDocumento: 158, pGrupo: docEleLote.grupo, pEmpresa: docEleLote.empresa, pFilial: docEleLote.filial, pUnidade: docEleLote.unidade, pSerie: docEleLote.tipodocumento, pNumeroSequencia: docEleLote.numerolote, pCnpjCpfCodigoEmissor: docEleLote.uf);
                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ProcessarRetornoLote, ToString() + ".processarRetornoEnvioLote", sMsgCancelar, (int)docEleLote.usuario, 158, docEleLote.grupo, docEleLote.empresa, docEleLote.filial, docEleLote.unidade, docEleLote.tipodocumento, null, pNumeroSequencia: docEleLote.numerolote, pCnpjCpfCodigoEmissor: docEleLote.uf);

                    // Records the failed attempt here because the early return skips the closing
                    // RegistraQtdDeTentativas call. The finally block still disposes EDIWS.
                    RegistraQtdDeTentativas(true, pTransacao, plog, docEleLote);

                    return;
                }

                // The receipt is cast to long, which is valid here because of the null check
                // above. A service error or a null Mensagem raises an exception that the catch
                // below handles.
                var EDIWSretorno = EDIWS.RetornoRecepcaoDocumentoEletronicoLote(empresa_configuracao.chaveacessowebservicedocumentoeletronico, docEleLote.tipodocumento, docEleLote.grupo, docEleLote.empresa, docEleLote.filial, docEleLote.unidade, (long)docEleLote.numeroreciboentrega);
                // ToUpper makes the comparison case-insensitive, and either of the two texts
                // counts as success. For example, "Lote processado" passes, while any other
                // message takes the warning branch.
                if (EDIWSretorno.Mensagem.ToUpper() != "LOTE PROCESSADO" && EDIWSretorno.Mensagem.ToUpper() != "ARQUIVO PROCESSADO")
                {
                    string sMensagemErro;
                    // Echoes the call parameters in order (type, group, company, branch, unit,
                    // receipt) except the access key, followed by the service's own message.
                    sMensagemErro = "Retorno do EDIWS método \"RetornoRecepcaoDocumentoEletronicoLote\" paramêtros(" + "xxx"
                                                                                                        + "," + docEleLote.tipodocumento
                                                                                                        + "," + docEleLote.grupo
                                                                                                        + "," + docEleLote.empresa
                                                                                                        + "," + docEleLote.filial
                                                                                                        + "," + docEleLote.unidade
                                                                                                        + "," + (long)docEleLote.numeroreciboentrega
                                                                                                        + "): " + Environment.NewLine
                                                                                                        + EDIWSretorno.Mensagem;

                    // Failures are written twice: as a Warning in the general log and as an Error
                    // in the automatic-emission log for the ProcessarRetornoLote routine.
                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".processarRetornoEnvioLote", sMensagemErro, pTipoDocumento: 158, pGrupo: docEleLote.grupo, pEmpresa: docEleLote.empresa, pFilial: docEleLote.filial, pUnidade: docEleLote.unidade, pSerie: docEleLote.tipodocumento, pNumeroSequencia: docEleLote.numerolote, pCnpjCpfCodigoEmissor: docEleLote.uf);
                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ProcessarRetornoLote, ToString() + ".processarRetornoEnvioLote", sMensagemErro, (int)docEleLote.usuario, 158, docEleLote.grupo, docEleLote.empresa, docEleLote.filial, docEleLote.unidade, docEleLote.tipodocumento, null, pNumeroSequencia: docEleLote.numerolote, pCnpjCpfCodigoEmissor: docEleLote.uf);

                    // Records a failed attempt, but processing does not stop here. The document
                    // rows are still read and logged, and the closing call at the end of the
                    // method also runs, passing false.
                    RegistraQtdDeTentativas(true, pTransacao, plog, docEleLote);
                }
                else
                {
                    string sMensagemErro;
                    sMensagemErro = "Retorno do EDIWS método \"RetornoRecepcaoDocumentoEletronicoLote\" paramêtros(" + "xxx"
                                                        + "," + docEleLote.tipodocumento
                                                        + "," + docEleLote.grupo
                                                        + "," + docEleLote.empresa
                                                        + "," + docEleLote.filial
                                                        + "," + docEleLote.unidade
                                                        + "," + (long)docEleLote.numeroreciboentrega
                                                        + "): " + Environment.NewLine
                                                        + EDIWSretorno.Mensagem;

                    // A successful batch message goes only to the general log as Information.
                    // Nothing is written to the automatic-emission log.
                    plog.GravarLog(enuTipoLog.Information, ToString() + ".processarRetornoEnvioLote", sMensagemErro, pTipoDocumento: 158, pGrupo: docEleLote.grupo, pEmpresa: docEleLote.empresa, pFilial: docEleLote.filial, pUnidade: docEleLote.unidade, pSerie: docEleLote.tipodocumento, pNumeroSequencia: docEleLote.numerolote, pCnpjCpfCodigoEmissor: docEleLote.uf);
                }

                // The using block disposes the repository after all document rows have been
                // handled, including when an exception propagates to the catch.
                using (Repositorio.DAL.Repositorios.documentoeletronicolote_documentoRepositorio repositorioDocEleLoteDoc = new Repositorio.DAL.Repositorios.documentoeletronicolote_documentoRepositorio(plog.GravaLog))
                {
                    // Rows are matched on group, company, uf, document type and batch number.
                    // Branch and unit are not part of this filter. The query is materialised with
                    // ToList before the loop.
                    List<Repositorio.Entidades.Repositorios.documentoeletronicolote_documento> lstDocEleLoteDoc = repositorioDocEleLoteDoc.Get(x => x.grupo == docEleLote.grupo && x.empresa == docEleLote.empresa && x.uf == docEleLote.uf && x.tipodocumento == docEleLote.tipodocumento && x.numerolote == docEleLote.numerolote).ToList();

                    foreach (Repositorio.Entidades.Repositorios.documentoeletronicolote_documento docEleLoteDoc in lstDocEleLoteDoc)
                    {
                        // Only situacao 3 is treated as accepted. Every other value is logged as a
                        // warning and an error using the row's descricaostatusresposta, and that
                        // row gets no endorsement.
                        if (docEleLoteDoc.situacao != 3)
                        {
                            string sMensagemErro;
                            sMensagemErro = "Retorno do EDIWS método \"RetornoRecepcaoDocumentoEletronicoLote\" paramêtros(" + "xxx"
                                                        + "," + docEleLote.tipodocumento
                                                        + "," + docEleLote.grupo
                                                        + "," + docEleLote.empresa
                                                        + "," + docEleLote.filial
                                                        + "," + docEleLote.unidade
                                                        + "," + (long)docEleLote.numeroreciboentrega
                                                        + "): " + Environment.NewLine
                                                        + docEleLoteDoc.descricaostatusresposta;

                            // Positional arguments: the first and last slots are null, and the
                            // document's own branch, unit, differentiator, series and sequence
                            // replace the batch fields used in the batch-level logs.
                            plog.GravarLog(enuTipoLog.Warning, ToString() + ".processarRetornoEnvioLote", sMensagemErro, null, docEleLoteDoc.tipodocumento, docEleLoteDoc.grupo, docEleLoteDoc.empresa, docEleLoteDoc.filialdocumento, docEleLoteDoc.unidadedocumento, docEleLoteDoc.diferenciadornumerodocumento, docEleLoteDoc.seriedocumento, docEleLoteDoc.numerosequenciadocumento, null);

                            // This overload takes the document fields positionally and uses the
                            // batch's usuario, so every row of a batch is attributed to the same
                            // user.
                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ProcessarRetornoLote, ToString() + ".processarRetornoEnvioLote", sMensagemErro, (int)docEleLote.usuario, docEleLoteDoc.tipodocumento, docEleLoteDoc.grupo, docEleLoteDoc.empresa, docEleLoteDoc.filialdocumento, docEleLoteDoc.unidadedocumento, docEleLoteDoc.diferenciadornumerodocumento, docEleLoteDoc.seriedocumento, docEleLoteDoc.numerosequenciadocumento);
                        }
                        else
                        {
                            string sMensagemErro;
                            sMensagemErro = "Retorno do EDIWS método \"RetornoRecepcaoDocumentoEletronicoLote\" paramêtros(" + "xxx"
                                                        + "," + docEleLote.tipodocumento
                                                        + "," + docEleLote.grupo
                                                        + "," + docEleLote.empresa
                                                        + "," + docEleLote.filial
                                                        + "," + docEleLote.unidade
                                                        + "," + (long)docEleLote.numeroreciboentrega
                                                        + "): " + Environment.NewLine
                                                        + docEleLoteDoc.descricaostatusresposta;

                            // Accepted rows are logged as Information in the general log only, so
                            // the automatic-emission log shows only rows that failed.
                            plog.GravarLog(enuTipoLog.Information, ToString() + ".processarRetornoEnvioLote", sMensagemErro, null, docEleLoteDoc.tipodocumento, docEleLoteDoc.grupo, docEleLoteDoc.empresa, docEleLoteDoc.filialdocumento, docEleLoteDoc.unidadedocumento, docEleLoteDoc.diferenciadornumerodocumento, docEleLoteDoc.seriedocumento, docEleLoteDoc.numerosequenciadocumento, null);

                            // Only CTe documents go on to insurance endorsement. Other accepted
                            // document types stop after the Information log.
                            if (docEleLoteDoc.tipodocumento == (int)enuDocumentoEletronicoTipo.CTe)
                            {
                                // The repository is disposed explicitly after the lookup and
                                // endorsement instead of through a using block.
                                Repositorio.DAL.Repositorios.averbacaoseguroRepositorio repAverbacaoSeguro = new Repositorio.DAL.Repositorios.averbacaoseguroRepositorio(plog.GravaLog);

                                // Looks for a pending endorsement record (evento 1, situacao 1) of
                                // type CTe whose group, company, branch, unit, differentiator,
                                // series and number match the document. If several match, the
                                // first is used; if none match, the result is null and no
                                // endorsement is attempted.
                                Repositorio.Entidades.Repositorios.averbacaoseguro averbacaoSeguroProcessar = repAverbacaoSeguro.Get(x => x.evento == 1 && x.situacao == 1 && x.tipodocumento == (int)enuDocumentoEletronicoTipo.CTe
                                                                                                                                                                && x.grupo == docEleLoteDoc.grupo && x.empresa == docEleLoteDoc.empresa && x.filialaverbacao == docEleLoteDoc.filialdocumento && x.unidadeaverbacao == docEleLoteDoc.unidadedocumento
                                                                                                                                                                && x.diferenciadornumerodocumento == docEleLoteDoc.diferenciadornumerodocumento && x.seriedocumento == docEleLoteDoc.seriedocumento
                                                                                                                                                                && x.numerodocumento == docEleLoteDoc.numerosequenciadocumento).ToList().FirstOrDefault();

                                if (averbacaoSeguroProcessar != null)
                                {
                                    // Endorsement is requested by the record's group, company and
                                    // sequence. The result decides whether and how anything is
                                    // logged.
                                    retornoaverbardocumento retornoAverbarDocMDFe = pAverbacao.AverbarDocumento(pAverbacaoUrlWebService, empresa_configuracao.chaveacessowebservicedocumentoeletronico, averbacaoSeguroProcessar.grupo, averbacaoSeguroProcessar.empresa, averbacaoSeguroProcessar.sequencia);

                                    // When gravarlog is false, the endorsement outcome is not
                                    // logged at all.
                                    if (retornoAverbarDocMDFe.gravarlog)
                                    {
                                        // The log level and routine name come from the endorsement
                                        // result, not from this method, so the same call can write
                                        // Information, Warning or Error entries.
                                        plog.GravarLog(retornoAverbarDocMDFe.tipolog, retornoAverbarDocMDFe.rotina, retornoAverbarDocMDFe.mensagem, null, docEleLoteDoc.tipodocumento, docEleLoteDoc.grupo, docEleLoteDoc.empresa, docEleLoteDoc.filialdocumento, docEleLoteDoc.unidadedocumento, docEleLoteDoc.diferenciadornumerodocumento, docEleLoteDoc.seriedocumento, docEleLoteDoc.numerosequenciadocumento, docEleLoteDoc.cnpjcpfcodigoemissordocumento);

                                        // Only Warning and Error outcomes reach the
                                        // automatic-emission log. Information outcomes stay in the
                                        // general log.
                                        if (retornoAverbarDocMDFe.tipolog == enuTipoLog.Warning || retornoAverbarDocMDFe.tipolog == enuTipoLog.Error)
                                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ProcessarRetornoLote, retornoAverbarDocMDFe.rotina, retornoAverbarDocMDFe.mensagem, (int)docEleLote.usuario, docEleLoteDoc.tipodocumento, docEleLoteDoc.grupo, docEleLoteDoc.empresa, docEleLoteDoc.filialdocumento, docEleLoteDoc.unidadedocumento, docEleLoteDoc.diferenciadornumerodocumento, docEleLoteDoc.seriedocumento, docEleLoteDoc.numerosequenciadocumento);
                                    }
                                }

                                repAverbacaoSeguro.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message carries only the service URL. The exception itself goes to the log
                // through ex and may also be written to the Windows event log named by
                // EventoWindowsLog/EventoWindowsFonte.
                string sMensagemErro = "Url WebService: " + EDIWS.Url + ",";
                plog.GravarLog(enuTipoLog.Error, ToString() + ".processarRetornoEnvioLote", sMensagemErro, pTipoDocumento: 158, pGrupo: docEleLote.grupo, pEmpresa: docEleLote.empresa, pFilial: docEleLote.filial, pUnidade: docEleLote.unidade, pSerie: docEleLote.tipodocumento, pNumeroSequencia: docEleLote.numerolote, pCnpjCpfCodigoEmissor: docEleLote.uf, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ProcessarRetornoLote, ToString() + ".processarRetornoEnvioLote", sMensagemErro, (int)docEleLote.usuario, 158, docEleLote.grupo, docEleLote.empresa, docEleLote.filial, docEleLote.unidade, docEleLote.tipodocumento, null, pNumeroSequencia: docEleLote.numerolote, pCnpjCpfCodigoEmissor: docEleLote.uf);

                // Makes the closing RegistraQtdDeTentativas call record a failed attempt for the
                // batch.
                bRetornoTentativa = true;
            }
            finally
            {
                // Runs on every exit path, including the early return for a missing receipt and
                // after an exception.
                EDIWS.Dispose();
            }

            // Reached on normal completion and after a caught exception, but not after the early
            // return for a missing receipt.
            RegistraQtdDeTentativas(bRetornoTentativa, pTransacao, plog, docEleLote);
        }


        /// <summary>
        /// Checks one document's current state on EDIWS by its access key. An attempt counts as
        /// failed only when the service answers situacao "ERRO" with a mensagem node, or when the
        /// call throws.
        /// </summary>
        private void SincronizarLoteDocumento(Repositorio.Entidades.Repositorios.documentoeletronicolote_documento docEleLoteDoc, Repositorio.Entidades.Repositorios.empresa_configuracao empresa_configuracao, Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog)
        {
            Repositorio.Services.WS.Drateviovirtual2.DrateVioVirtual2 EDIWS = new WS.Drateviovirtual2.DrateVioVirtual2();
            EDIWS.Url = cUrlWebService + "DrateVio/EDIWS/DrateVioVirtual2.asmx";
            EDIWS.Timeout = 600000;
            bool bRetornoTentativa = false;

            try
            {
                XmlNode EDIWSXmlNodeRetorno;
                XmlNode EDIWSXmlNodeSituacao;
                XmlNode EDIWSXmlNodeMensagem;

                // A null reply skips all checks, leaving the attempt recorded as successful.
                EDIWSXmlNodeRetorno = EDIWS.ConsultarDocumentoEletronico(empresa_configuracao.chaveacessowebservicedocumentoeletronico, docEleLoteDoc.chaveacesso);

                if (EDIWSXmlNodeRetorno != null)
                {
                    #region "LocalName='situacao'"
                    string sValor = "";
                    // local-name() ignores XML namespaces, and // searches the whole reply, so the
                    // first situacao element at any depth is used.
                    EDIWSXmlNodeSituacao = EDIWSXmlNodeRetorno.SelectSingleNode("//*[local-name()='situacao']");
                    string XmlRetornoCompleto = EDIWSXmlNodeRetorno.InnerXml;
                    if (EDIWSXmlNodeSituacao != null)
                    {
                        // InnerXml returns the element's content including any child markup, so
                        // only a plain "erro" text in any casing matches below.
                        sValor = EDIWSXmlNodeSituacao.InnerXml;
                    }
                    // A missing situacao node leaves sValor empty, so it is treated like any
                    // non-error state and nothing is logged.
                    if (sValor.ToUpper() == "ERRO")
                    {
                        // Even when situacao is ERRO, no log is written and the attempt stays
                        // successful if the reply has no mensagem element.
                        EDIWSXmlNodeMensagem = EDIWSXmlNodeRetorno.SelectSingleNode("//*[local-name()='mensagem']");
                        if (EDIWSXmlNodeMensagem != null)
                        {
                            string sMensagemErro;

                            sMensagemErro = "Retorno do EDIWS método \"ConsultarDocumentoEletronico\" paramêtros(xxx," + docEleLoteDoc.chaveacesso + "): " + Environment.NewLine + EDIWSXmlNodeMensagem.InnerXml;
                            plog.GravarLog(enuTipoLog.Error, ToString() + ".SincronizarLoteDocumento", sMensagemErro, null, docEleLoteDoc.tipodocumento, docEleLoteDoc.grupo, docEleLoteDoc.empresa, docEleLoteDoc.filialdocumento, docEleLoteDoc.unidadedocumento, docEleLoteDoc.diferenciadornumerodocumento, docEleLoteDoc.seriedocumento, docEleLoteDoc.numerosequenciadocumento, docEleLoteDoc.cnpjcpfcodigoemissordocumento);
                            // The user code is fixed at 1 here, while the batch method passes
                            // docEleLote.usuario.
                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.ProcessarRetornoLote, ToString() + ".SincronizarLoteDocumento", sMensagemErro, 1, docEleLoteDoc.tipodocumento, docEleLoteDoc.grupo, docEleLoteDoc.empresa, docEleLoteDoc.filialdocumento, docEleLoteDoc.unidadedocumento, docEleLoteDoc.diferenciadornumerodocumento, docEleLoteDoc.seriedocumento, docEleLoteDoc.numerosequenciadocumento);

                            // Marks the attempt as failed for the closing RegistraQtdDeTentativas
                            // call.
                            bRetornoTentativa = true;
                        }
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
                string sMensagemErro = " Url WebService: " + EDIWS.Url + ",";
                // On an exception this writes only the general log, with document type 158 and the
                // row's batch number and uf in the sequence and CNPJ/CPF slots. Nothing goes to
                // the automatic-emission log.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".SincronizarLoteDocumento", sMensagemErro, null, 158, docEleLoteDoc.grupo, docEleLoteDoc.empresa, docEleLoteDoc.filialdocumento, docEleLoteDoc.unidadedocumento, docEleLoteDoc.tipodocumento, null, docEleLoteDoc.numerolote, docEleLoteDoc.uf, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);

                bRetornoTentativa = true;
            }
            finally
            {
                EDIWS.Dispose();
            }

            // Passes the document row by name instead of a batch, so the attempt count is recorded
            // against this document.
            RegistraQtdDeTentativas(bRetornoTentativa, pTransacao, plog, docEleLoteDoc: docEleLoteDoc);
        }
    }
}
