/*
 * Imports MDFe XML documents from a remote web service for one integration record, and runs a
 * background loop for a second integration. The import picks the production or homologation URL,
 * builds a one-day date string, and asks the service for protocol numbers for that day. It then
 * fetches the XML in batches of ten and hands each emission or cancellation document to
 * IncluirXmlDocumentoEletronico. When a stored specific date was queried successfully, the finally
 * block moves that date forward one day, or clears it once it reaches today. The loop method opens
 * a new Transacao on each pass and runs two processing steps in order, then sleeps until the next
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using Services.WS.MultiCTe.MDFe.Versao1;

namespace Repositorio.Services.BrabeVio
{
    public partial class ConsultarImportarDocumento
    {
        private void ProcessarImportacaoMULTICTE_ImportarXMLMDFe_Versao1(integracaoxmlemitidoterceiro_xml pIntegXmlEmitxml, Transacao pTransacao, LogIncluir plog)
        {
            // Reused for every log message in the method; only the last assignment matters for
            // each GravarLog call.
            var mensagem = "";

            var URL = "";
            // Decides whether the finally block moves the stored date. It turns true only after
            // ObterProtocolos returns Status true. It is set back to false when any batch's
            // ObterXML fails or when an exception reaches the outer catch.
            var bSucesso = false;
            try
            {
                // Only the value 1 selects the production URL; any other value selects
                // homologation.
                if (pIntegXmlEmitxml.ambienteemissao == 1)
                    URL = pIntegXmlEmitxml.urlwebserviceproducao;
                else
                    URL = pIntegXmlEmitxml.urlwebservicehomologacao;

                using (var cliente = new MDFe())
                {
                    // Removes a trailing "/definitions?singlewsdl" without regard to case, so a
                    // WSDL address becomes the endpoint. For example
                    // ".../MDFe.svc/definitions?singlewsdl" becomes ".../MDFe.svc". URLs without
                    // that suffix pass through unchanged.
                    cliente.Url = Regex.Replace(URL, @"([/]definitions[?]singlewsdl)", "", RegexOptions.IgnoreCase);

                    cliente.Timeout = ParametroSistema.TimeOutClientWebService;

                    var strData = "";
                    var culture = new CultureInfo("pt-BR");

                    // With the flag at 1, the stored date is queried; otherwise the current day is
                    // used.
                    if (pIntegXmlEmitxml.consultardataespecifica == 1)
                    {
                        // The flag is set but no date is stored. The method logs a warning and
                        // returns; the finally block still runs, but bSucesso is false, so the
                        // record is left as is.
                        if (pIntegXmlEmitxml.dtdataespecifica == null)
                        {
                            mensagem = "Data específica para importação não definida.";
                            plog.GravarLog(enuTipoLog.Warning, ToString() + ".ProcessarImportacaoMULTICTE_ImportarXMLMDFe",
                            mensagem, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null, null, null, null,
                            null, null, pIntegXmlEmitxml.id);
                            return;
                        }

                        var dt = (DateTime) pIntegXmlEmitxml.dtdataespecifica;
                        // The same dd/MM/yyyy string is later passed as both the start and end
                        // arguments, so each call covers exactly one day.
                        strData = dt.ToString("dd/MM/yyyy", culture);
                    }
                    else
                    {
                        var dt = DateTime.Now;
                        strData = dt.ToString("dd/MM/yyyy", culture);
                    }

                    filial filial = null;
                    // The branch is found by grupo, empresa and filial in the transaction's
                    // context. Its cnpj is sent with the password on both service calls.
                    using (var repositorioFilial = new filialRepositorio(pTransacao.getContext()))
                    {
                        filial = repositorioFilial.Find(pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa,
                            pIntegXmlEmitxml.filial);
                    }

                    RetornoOfArrayOfintuHEDJ7Dj retornoProtocolos = null;
                    // Any exception here is logged at Debug with the endpoint URL, and the method
                    // returns. bSucesso is still false, so the stored date does not move.
                    try
                    {
                        retornoProtocolos = cliente.ObterProtocolos(filial.cnpj, pIntegXmlEmitxml.senha, strData, strData, null);
                    }
                    catch (Exception ex)
                    {
                        mensagem = string.Format("Url WebService: {0},",
                        cliente.Url);
                        plog.GravarLog(enuTipoLog.Debug,
                            ToString() + ".ProcessarImportacaoMULTICTE_ImportarXMLMDFe.AcessoWebService", mensagem, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa,
                            pIntegXmlEmitxml.filial, null, null, null, null, null, null, null, pIntegXmlEmitxml.id, ex, EventoWindowsLog, EventoWindowsFonte);
                        return;
                    }

                    // A Status of false from the service is logged with its message, and the
                    // method stops before any XML is fetched.
                    if (!retornoProtocolos.Status)
                    {
                        mensagem = string.Format("Ocorreu um erro ao ObterProtocolos, Status: {0}, Mensagem: {1}.",
                            retornoProtocolos.Status, retornoProtocolos.Mensagem);
                        plog.GravarLog(enuTipoLog.Debug,
                            ToString() + ".ProcessarImportacaoMULTICTE_ImportarXMLMDFe", mensagem, null, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa,
                            pIntegXmlEmitxml.filial, null, null, null, null, null, null, pIntegXmlEmitxml.id);
                        return;
                    }

                    bSucesso = true;
                    // Protocols are split into groups of at most ten, one ObterXML call per group.
                    // For example, 23 protocols give batches of 10, 10 and 3. With no protocols
                    // there are no batches and bSucesso stays true, so an empty day still advances
                    // the date.
                    var listXML = new List<List<int>>();
                    var tempList = new List<int>();

                    foreach (var protocolo in retornoProtocolos.Objeto)
                    {
                        tempList.Add(protocolo);

                        if (tempList.Count() == 10)
                        {
                            listXML.Add(tempList);
                            tempList = new List<int>();
                        }
                    }

                    // Adds the last, partial batch; without this the remainder after the last full
                    // group of ten would never be fetched.
                    if (tempList.Count() > 0)
                        listXML.Add(tempList);

                    foreach (var temp in listXML)
                    {
                        // An exception from this call is not caught per batch. It goes to the
                        // outer catch, skips the remaining batches and marks the run as failed.
                        var retornoXMLs = cliente.ObterXML(filial.cnpj, pIntegXmlEmitxml.senha, temp.ToArray());

                        if (!retornoXMLs.Status)
                        {
                            mensagem = string.Format("Ocorreu um erro ao ObterXML, Status: {0}, Mensagem: {1}.",
                                retornoXMLs.Status, retornoXMLs.Mensagem);
                            plog.GravarLog(enuTipoLog.Debug,
                                ToString() + ".ProcessarImportacaoMULTICTE_ImportarXMLMDFe", mensagem, null, null, null,
                                pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null,
                                null, null, null, null, pIntegXmlEmitxml.id);
                            // A failed batch is logged and the loop goes on to the next one.
                            // bSucesso becomes false, so the same day is queried again on a later
                            // run.
                            bSucesso = false;
                        }
                        else
                        {
                            foreach (var xml in retornoXMLs.Objeto)
                            {
                                try
                                {
                                    // Only Emissao and Cancelamento are handled; other types are
                                    // skipped. Both are parsed into an XmlDocument and passed with
                                    // the key and the value 11.
                                    if (xml.TipoXML == TipoXML.Emissao)
                                    {
                                        try
                                        {
                                            // Parse or insert errors are caught per document and
                                            // logged under ".Emissao". They do not change
                                            // bSucesso, so the date can still advance past a
                                            // document that failed.
                                            var xmlDocument = new XmlDocument();
                                            xmlDocument.LoadXml(xml.XML);
                                            IncluirXmlDocumentoEletronico(pTransacao, plog, pIntegXmlEmitxml.grupo,
                                                pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, xmlDocument,
                                                xml.Chave, 11);
                                        }
                                        catch (Exception e)
                                        {
                                            plog.GravarLog(enuTipoLog.Debug,
                                                ToString() + ".ProcessarImportacaoMULTICTE_ImportarXMLMDFe" +
                                                ".Emissao", null, null, null,
                                                pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa,
                                                pIntegXmlEmitxml.filial, null, null, null, null, null, null, null,
                                                pIntegXmlEmitxml.id, e, EventoWindowsLog, EventoWindowsFonte);
                                        }
                                    }

                                    if (xml.TipoXML == TipoXML.Cancelamento)
                                    {
                                        try
                                        {
                                            // Handled the same way as emission, but errors are
                                            // logged under ".Cancelamento".
                                            var xmlDocument = new XmlDocument();
                                            xmlDocument.LoadXml(xml.XML);
                                            IncluirXmlDocumentoEletronico(pTransacao, plog, pIntegXmlEmitxml.grupo,
                                                pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, xmlDocument,
                                                xml.Chave, 11);
                                        }
                                        catch (Exception e)
                                        {
                                            plog.GravarLog(enuTipoLog.Debug,
                                                ToString() + ".ProcessarImportacaoMULTICTE_ImportarXMLMDFe" +
                                                ".Cancelamento", null, null, null,
                                                pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa,
                                                pIntegXmlEmitxml.filial, null, null,
                                                null, null, null, null, null, pIntegXmlEmitxml.id, e, EventoWindowsLog,
                                                EventoWindowsFonte);
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // Catches errors that escape the inner try blocks for one
                                    // item. It logs them and moves on to the next XML.
                                    plog.GravarLog(enuTipoLog.Debug,
                                        ToString() + ".ProcessarImportacaoMULTICTE_ImportarXMLMDFe", null, null, null,
                                        pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial,
                                        null, null, null, null, null, null, null, pIntegXmlEmitxml.id, e,
                                        EventoWindowsLog, EventoWindowsFonte);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception not handled above marks the run as failed, so the finally block
                // leaves the stored date untouched.
                bSucesso = false;
                plog.GravarLog(enuTipoLog.Debug,
                            ToString() + ".ProcessarImportacaoMULTICTE_ImportarXMLMDFe", null, null, null,
                            pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial,
                            null, null, null, null, null, null, null, pIntegXmlEmitxml.id, e,
                            EventoWindowsLog, EventoWindowsFonte);
            }
            finally
            {
                // Runs only in specific-date mode after a successful query. The record is read
                // again by id rather than taken from the parameter.
                if (pIntegXmlEmitxml.consultardataespecifica == 1 && bSucesso)
                {
                    using (var repositorio = new integracaoxmlemitidoterceiro_xmlRepositorio(pTransacao.getContext()))
                    {
                        var integracao = repositorio.Find(pIntegXmlEmitxml.id);

                        if (integracao != null && integracao.dtdataespecifica != null)
                        {
                            // A date before today moves ahead one day. A date equal to or after
                            // today clears both the flag and the date. For example, a date of
                            // yesterday becomes today after one successful run, and the next
                            // successful run clears it.
                            if ((DateTime) integracao.dtdataespecifica < DateTime.Today)
                            {
                                mensagem = string.Format("Data específica incrementada: {0}.",
                                    ((DateTime) integracao.dtdataespecifica).AddDays(1).ToString("dd/MM/yyyy"));
                                plog.GravarLog(enuTipoLog.Information,
                                    ToString() + ".ProcessarImportacaoMULTICTE_ImportarXMLMDFe", mensagem, null, null,
                                    integracao.grupo, integracao.empresa, integracao.filial, null, null, null, null, null, null,
                                    null, integracao.id);

                                integracao.dtdataespecifica = ((DateTime) integracao.dtdataespecifica).AddDays(1);
                            }
                            else
                            {
                                mensagem = "Data específica desmarcada.";
                                plog.GravarLog(enuTipoLog.Information,
                                    ToString() + ".ProcessarImportacaoMULTICTE_ImportarXMLMDFe", mensagem, null, null,
                                    integracao.grupo, integracao.empresa, integracao.filial, null, null, null, null, null, null,
                                    null, integracao.id);

                                integracao.consultardataespecifica = (int)enuSimNao.Nao;
                                integracao.dtdataespecifica = null;
                            }

                            // Only these two columns are marked for update, and SaveAll writes
                            // them through the same transaction context.
                            repositorio.Atualizar(integracao, new[] {"consultardataespecifica", "dtdataespecifica"});
                            repositorio.SaveAll();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs while bNonStop is true, one import-and-collect cycle per pass.
        /// </summary>
        private void ThreadIntegracaoCYVELOR()
        {
            try
            {
                while (bNonStop)
                {
                    // A fresh transaction and logger are created for each pass and disposed before
                    // the thread sleeps.
                    using (var transacao = new Transacao())
                    {
                        var plog = new LogIncluir(enuCodigoServico.IDEEService, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());

                        transacao.SetProcedureLog(plog.GravaLog);

                        try
                        {
                            // Order matters: an exception in the import skips the collect step for
                            // this pass. It is logged at Error level and the loop continues.
                            ProcessarIntegracaoCYVELOR_ImportarPedido(transacao, plog);
                            ProcessarIntegracaoCYVELOR_GerarColeta(transacao, plog);
                        }
                        catch (Exception e)
                        {
                            plog.GravarLog(enuTipoLog.Error, ToString() + ".ThreadIntegracaoCYVELOR", null, null,
                                null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog,
                                EventoWindowsFonte);
                        }
                    }

                    // When the integration is disabled, the loop ends after the current pass, so
                    // one pass always runs.
                    if (!ParametroSistema.HabilitarIntegracaoCYVELOR)
                        break;

                    // bNonStop is checked again so that a stop requested during processing does
                    // not wait through a sleep.
                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoCYVELOR));
                }
            }
            catch (Exception e)
            {
                // An exception that escapes the loop, such as one from creating the transaction or
                // logger, is written to the Windows event log and ends the thread.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, e);
            }
        }
    }
}
