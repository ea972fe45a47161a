/*
 * Imports CT-e XML documents for one branch from an external web service, one calendar day per
 * run. The flow first picks a production or homologation endpoint and builds a dd/MM/yyyy date
 * (either the configured specific date or today). It then looks up the branch CNPJ and asks the
 * service for that day's protocol numbers, fetching their XMLs in batches of ten. Each emission or
 * cancellation XML is parsed and handed to IncluirXmlDocumentoEletronico. Failures are written to
 * plog rather than propagated from the main body, and the finally block may advance or clear the
 * stored specific date.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.BrabeVio
{
    /// <summary>
    /// Consultar e Importar Documento
    /// </summary>
    public partial class ConsultarImportarDocumento
    {
        /// <summary>
        /// pTransacao's context is shared by the branch lookup and by the record update in finally,
        /// so both run against the same transaction context; pIntegXmlEmitxml and plog are used
        /// without null checks.
        /// </summary>
        private void ProcessarImportacaoMULTICTE_ImportarXMLCTe_Versao1(
            Entidades.Repositorios.integracaoxmlemitidoterceiro_xml pIntegXmlEmitxml,
            DAL.Contexto.Transacao pTransacao, 
            Maintenance.LogIncluir plog
            )
        {
            string sRetorno = "";
            string sEnderecoWebService = "";
            // Set only on web-service level failures (ObterProtocolos exception or false status,
            // ObterXML false status, or anything reaching the outer catch). The finally block
            // reads it: per-item parse or insert errors, and the early returns for a missing URL
            // or date, leave it false.
            bool bFalhou = false;

            try
            {
                // Only the value 1 selects the production URL; every other value, including 0,
                // falls through to the homologation URL.
                if (pIntegXmlEmitxml.ambienteemissao == 1)
                {
                    sEnderecoWebService = pIntegXmlEmitxml.urlwebserviceproducao;
                }
                else
                {
                    sEnderecoWebService = pIntegXmlEmitxml.urlwebservicehomologacao;
                }
                //
                if (string.IsNullOrEmpty(sEnderecoWebService))
                {
                    sRetorno = "URL do webservice não definida.";
                    plog.GravarLog(enuTipoLog.Erro, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe"), sRetorno, null, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null, null, null, null, null, pIntegXmlEmitxml.id);
                    return;
                }
                //
                using (global::Services.WS.MultiCTe.CTe.Versao1.CTe auxiliarWebService = new global::Services.WS.MultiCTe.CTe.Versao1.CTe())
                {
                    // Removes a "/definitions?singlewsdl" segment in any letter case, so a
                    // configured WSDL-document address still works as the SOAP endpoint, e.g.
                    // ".../CTe.svc/definitions?singleWsdl" becomes ".../CTe.svc".
                    auxiliarWebService.Url = System.Text.RegularExpressions.Regex.Replace(sEnderecoWebService, @"([/]definitions[?]singlewsdl)", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    auxiliarWebService.Timeout = ParametroSistema.TimeOutClientWebService;
                    //
                    string dataSolicitada = "";
                    // With pt-BR the "/" in the format string renders as "/", so day 5 of month 3
                    // produces "05/03/" followed by the four-digit year.
                    CultureInfo culturaLocal = new CultureInfo("pt-BR");
                    if (pIntegXmlEmitxml.consultardataespecifica == 1)
                    {
                        // With specific-date mode on but no date stored, the run logs and exits;
                        // the finally block then finds the date null and changes nothing.
                        if (pIntegXmlEmitxml.dtdataespecifica == null)
                        {
                            sRetorno = "Data específica para importação não definida.";
                            plog.GravarLog(enuTipoLog.Erro, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe"), sRetorno, null, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null, null, null, null, null, pIntegXmlEmitxml.id);
                            return;
                        }
                        //
                        DateTime data = (DateTime)pIntegXmlEmitxml.dtdataespecifica;
                        // The same string is later passed as both start and end of the range, so
                        // each run covers exactly one day.
                        dataSolicitada = data.ToString("dd/MM/yyyy", culturaLocal);
                    }
                    else
                    {
                        // Uses the local machine clock, so the day requested depends on the
                        // server's time zone.
                        DateTime data = DateTime.Now;
                        dataSolicitada = data.ToString("dd/MM/yyyy", culturaLocal);
                    }
                    //
                    Entidades.Repositorios.filial FilialItem = null;
                    using (DAL.Repositorios.filialRepositorio FilialRepo = new DAL.Repositorios.filialRepositorio(pTransacao.getContext()))
                    {
                        // If no branch matches, FilialItem stays null and the FilialItem.cnpj
                        // access below throws inside the try, which is logged as an
                        // AcessoWebService exception and sets the failure flag.
                        FilialItem = FilialRepo.Find(pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial);
                    }
                    //
                    // CTe
                    //
                    global::Services.WS.MultiCTe.CTe.Versao1.RetornoOfArrayOfintuHEDJ7Dj RetornoProtocolosCTe = null;
                    try
                    {
                        // The date string goes in as both range bounds; the last argument is
                        // passed as null.
                        RetornoProtocolosCTe = auxiliarWebService.ObterProtocolos(
                            FilialItem.cnpj,
                            pIntegXmlEmitxml.senha,
                            dataSolicitada,
                            dataSolicitada,
                            null);
                    }
                    catch (Exception ex)
                    {
                        bFalhou = true;
                        sRetorno = string.Format("Url WebService: {0},", sEnderecoWebService);
                        plog.GravarLog(enuTipoLog.Exception, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe", ".", "AcessoWebService"), sRetorno, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null, null, null, null, null, null, pIntegXmlEmitxml.id, ex, EventoWindowsLog, EventoWindowsFonte);
                        return;
                    }
                    //
                    if (RetornoProtocolosCTe.Status == false)
                    {
                        bFalhou = true;
                        sRetorno = string.Format("Ocorreu um erro ao ObterProtocolos, Status: {0}, Mensagem: {1}.", RetornoProtocolosCTe.Status, RetornoProtocolosCTe.Mensagem);
                        plog.GravarLog(enuTipoLog.Exception, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe"), sRetorno, null, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null, null, null, null, null, pIntegXmlEmitxml.id);
                        return;
                    }
                    //
                    List<List<int>> listaProtocolos = new List<List<int>>();
                    List<int> lstMontarLista = new List<int>();
                    foreach (int item in RetornoProtocolosCTe.Objeto)
                    {
                        lstMontarLista.Add(item);
                        if (lstMontarLista.Count() == 10)
                        {
                            listaProtocolos.Add(lstMontarLista);
                            lstMontarLista = new List<int>();
                        }
                    }
                    //
                    if (lstMontarLista.Count() > 0)
                    {
                    listaProtocolos.Add(lstMontarLista);
                    }
                    //
                    foreach (List<int> protocolos in listaProtocolos)
                    {
                        // An exception here is not caught locally; it reaches the outer catch,
                        // abandons the remaining batches and sets the failure flag.
                        global::Services.WS.MultiCTe.CTe.Versao1.RetornoOfArrayOfRetornoConsultaXMLlQrtB7Zh RetornoXMLsCTe = auxiliarWebService.ObterXML(
                            FilialItem.cnpj,
                            pIntegXmlEmitxml.senha,
                            protocolos.ToArray());
                        // A failed batch is logged and skipped while later batches still run, but
                        // bFalhou keeps the specific date from advancing.
                        if (RetornoXMLsCTe.Status == false)
                        {
                            bFalhou = true;
                            sRetorno = string.Format("Ocorreu um erro ao ObterXML, Status: {0}, Mensagem: {1}.", RetornoXMLsCTe.Status, RetornoXMLsCTe.Mensagem);
                            plog.GravarLog(enuTipoLog.Exception, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe"), sRetorno, null, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null, null, null, null, null, pIntegXmlEmitxml.id);
                            continue;
                        }
                        foreach (var item in RetornoXMLsCTe.Objeto)
                        {
                            // Catches errors outside the two inner handlers, such as a failing
                            // Convert.ToInt32, so one bad item never stops the rest of the batch.
                            try
                            {
                                // Type 0 is handled as an emission XML; types other than 0 and
                                // Cancelamento are ignored without logging.
                                if (Convert.ToInt32(item.TipoXML) == 0)
                                {
                                    try
                                    {
                                        // Malformed XML makes LoadXml throw; the inner catch logs
                                        // it under ".Emissao" and the loop continues with the next
                                        // item.
                                        XmlDocument xmldoc = new XmlDocument();
                                        xmldoc.LoadXml(item.XML);
                                        IncluirXmlDocumentoEletronico(pTransacao, plog, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, xmldoc, item.Chave, (int)Maintenance.Enums.enuDocumentoEletronicoTipo.Cte, null, null, null, null, null);
                                    }
                                    catch (Exception ex)
                                    {
                                        plog.GravarLog(enuTipoLog.Exception, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe", ".", "Emissao"), null, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null, null, null, null, null, null, pIntegXmlEmitxml.id, ex, EventoWindowsLog, EventoWindowsFonte);
                                    }
                                }
                                //
                                if (Convert.ToInt32(item.TipoXML) == Convert.ToInt32(global::Services.WS.MultiCTe.CTe.Versao1.TipoXML.Cancelamento))
                                {
                                    try
                                    {
                                        XmlDocument xmldoc = new XmlDocument();
                                        xmldoc.LoadXml(item.XML);
                                        IncluirXmlDocumentoEletronico(pTransacao, plog, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, xmldoc, item.Chave, (int)Maintenance.Enums.enuDocumentoEletronicoTipo.Cte, null, null, null, null, null);
                                    }
                                    catch (Exception ex)
                                    {
                                        plog.GravarLog(enuTipoLog.Exception, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe", ".", "Cancelamento"), null, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null, null, null, null, null, null, pIntegXmlEmitxml.id, ex, EventoWindowsLog, EventoWindowsFonte);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                plog.GravarLog(enuTipoLog.Exception, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe"), null, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null, null, null, null, null, null, pIntegXmlEmitxml.id, ex, EventoWindowsLog, EventoWindowsFonte);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unhandled error in the main body lands here, is logged, and marks the run as
                // failed before finally runs.
                bFalhou = true;
                plog.GravarLog(enuTipoLog.Exception, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe"), null, null, null, pIntegXmlEmitxml.grupo, pIntegXmlEmitxml.empresa, pIntegXmlEmitxml.filial, null, null, null, null, null, null, null, pIntegXmlEmitxml.id, ex, EventoWindowsLog, EventoWindowsFonte);
            }
            finally
            {
                //
                // Atualizar a data de importacao para o dia seguinte
                //
                if (pIntegXmlEmitxml.consultardataespecifica == 1 && !bFalhou)
                {
                    // Runs only in specific-date mode after a run with no failure flag. The record
                    // is re-read by id instead of reusing pIntegXmlEmitxml.
                    using (DAL.Repositorios.integracaoxmlemitidoterceiro_xmlRepositorio EmpRepo = new DAL.Repositorios.integracaoxmlemitidoterceiro_xmlRepositorio(pTransacao.getContext()))
                    {
                        Entidades.Repositorios.integracaoxmlemitidoterceiro_xml Item = EmpRepo.Find(pIntegXmlEmitxml.id);
                        if (Item != null)
                        {
                            if (Item.dtdataespecifica != null)
                            {
                                // Advances one day per successful run until the date is no longer
                                // before today. For example, a date three days back is imported
                                // and then moved forward. When it reaches today, that day is
                                // imported and the mode is switched off, so later runs fall back
                                // to DateTime.Now.
                                if (Item.dtdataespecifica < DateTime.Today)
                                {
                                    // Logs the incremented date before it is assigned on the next
                                    // line.
                                    sRetorno = string.Format("Data específica incrementada: {0}.", ((DateTime)Item.dtdataespecifica).AddDays(1).ToString("dd/MM/yyyy"));
                                    plog.GravarLog(enuTipoLog.Informacao, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe"), sRetorno, null, null, Item.grupo, Item.empresa, Item.filial, null, null, null, null, null, null, null, Item.id);
                                    Item.dtdataespecifica = ((DateTime)Item.dtdataespecifica).AddDays(1);
                                }
                                else
                                {
                                    sRetorno = "Data específica desmarcada.";
                                    plog.GravarLog(enuTipoLog.Informacao, string.Concat(this.ToString(), ".", "ProcessarImportacaoMULTICTE_ImportarXMLCTe"), sRetorno, null, null, Item.grupo, Item.empresa, Item.filial, null, null, null, null, null, null, null, Item.id);
                                    Item.consultardataespecifica = (int)Maintenance.Enums.enuSimNao.Nao;
                                    Item.dtdataespecifica = null;
                                }
                                // The property-name list limits the update to these two columns,
                                // and SaveAll writes them through the shared transaction context.
                                EmpRepo.Atualizar(Item, new string[] 
                                { 
                                    "consultardataespecifica", 
                                    "dtdataespecifica" 
                                });
                                EmpRepo.SaveAll();
                            }
                        }
                    }
                }
                //
            }
        }
    }
}
