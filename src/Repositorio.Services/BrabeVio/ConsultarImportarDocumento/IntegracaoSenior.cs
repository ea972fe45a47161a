/*
 * Sends pending exam results to the medicine and safety web service and imports CT-e documents
 * returned by the ZENRIVIK service, logging failures through LogIncluir instead of throwing them.
 * For exam results, ProcessarIntegracaoSistemaMedicinaSegurancaSenior selects pending integration
 * rows. EnviarChecagemSistemaMedSegSenior then builds each request with
 * GerarXmlEnvioResultadoExame and calls Resultados_3, and ProcessarRetornoWSSenior stores the
 * serialized request, the response and the new status. ThreadIntegracaoZENRIVIK repeats a pass of
 * four ZENRIVIK steps, sleeping between passes, until bNonStop is cleared or the integration is
 * disabled. ProcessarIntegracaoZENRIVIK, the first step, imports each returned CT-e, records a
 * tracking row per access key and advances the stored last NSU; repositories share the caller's
 * Transacao context and settings come from ParametroSistema.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.BrabeVio.ZENRIVIK;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Services.WS.SistemaMedSegSenior.ResultadoExame;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;

namespace Repositorio.Services.BrabeVio
{
    /// <summary>
    /// Serviço que centraliza os processos voltados para a consulta de informações e importação de documento eletrônico
    /// </summary>
    public partial class ConsultarImportarDocumento
    {
        #region Integração Sistema Medicina e Segurança Senior

        /// <summary>
        /// Processar procedimento de integração sistema medicina e segurança Senior
        /// </summary>
        public void ProcessarIntegracaoSistemaMedicinaSegurancaSenior(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // The environment setting must equal exactly "producao" to pick the production
                // URL; any other value, including an empty one, selects the homologation URL.
                String pUrlWebService = ParametroSistema.AmbienteIntegracaoWSSenior == "producao" ? ParametroSistema.UrlProducaoWSResultadoExamesSincrono : ParametroSistema.UrlHomologacaoWSResultadoExamesSincrono;

                // Missing configuration is logged as a warning and the run ends without touching
                // any record, so pending rows keep situacaoenvio 1 for a later run.
                if (String.IsNullOrEmpty(pUrlWebService))
                {
                    String pMensagemErro = "Para efetuar a integração com o Sistema de Medicina e Segurança Senior é necessário informar a url do webservice.";
                    plog.GravarLog(Maintenance.Enums.enuTipoLog.Warning, ToString() + ".ExecutarProcedimentoIntegracaoSistemaMedicinaSegurancaSenior", pMensagemErro);
                    return;
                }

                // Both credentials are required because they are passed on every Resultados_3 call
                // made in EnviarChecagemSistemaMedSegSenior.
                if (string.IsNullOrEmpty(ParametroSistema.UsuarioIntegracaoMedicinaSegurancaSenior) || string.IsNullOrEmpty(ParametroSistema.SenhaIntegracaoMedicinaSegurancaSenior))
                {
                    String pMensagemErro = "Para efetuar a integração com o Sistema de Medicina e Segurança Senior é necessário informar o usuário e senha de autenticação.";
                    plog.GravarLog(Maintenance.Enums.enuTipoLog.Warning, ToString() + ".ExecutarProcedimentoIntegracaoSistemaMedicinaSegurancaSenior", pMensagemErro);
                    return;
                }

                using (integracaomotoristamedsegseniorRepositorio pIntegraRepositorio = new integracaomotoristamedsegseniorRepositorio(pTransacao.getContext()))
                {
                    // Only rows still pending (situacaoenvio 1) and included within the last five
                    // days are sent, so a row left pending longer is no longer selected. Example:
                    // a run at noon on day 10 takes rows whose dtinc is noon of day 5 or later.
                    DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-5);
                    List<integracaomotoristamedsegsenior> lIntegMotMedSegSenior = pIntegraRepositorio.Get(x => x.situacaoenvio == 1 && x.dtinc >= dtInclusaoFiltro).ToList();
                    foreach (var integMotMedSegSenior in lIntegMotMedSegSenior)
                    {
                        // Each record is sent on its own, and EnviarChecagemSistemaMedSegSenior
                        // catches and logs its own failures, so one bad record does not stop the
                        // others.
                        EnviarChecagemSistemaMedSegSenior(integMotMedSegSenior, pUrlWebService, pTransacao, plog);
                    }
                }
            }
            catch (Exception pException)
            {
                // Reached only for failures outside the per-record sends, such as reading settings
                // or querying pending rows; the entry is tagged with the ExecutarProcedimento name
                // rather than this method's name.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ExecutarProcedimentoIntegracaoSistemaMedicinaSegurancaSenior", ex: pException, pGravarEvento: true, pEventoWindowsFonte: EventoWindowsFonte, pEventoWindowsLog: EventoWindowsLog);
            }
        }

        /// <summary>
        /// Enviar resultados de exames no formato esperado para o sistema Medicina e Segurança Senior.
        /// </summary>
        private void EnviarChecagemSistemaMedSegSenior(integracaomotoristamedsegsenior pIntegMotMedSegSenior, String pUrlWebService, Transacao pTransacao, LogIncluir plog)
        {
            // Stays null unless the web service call returns, and only a non-null response leads
            // to the status update below.
            resultadosExamesResultados3Out pRetornoWS = null;
            try
            {
                using (g5seniorservices wsGsenior = new g5seniorservices())
                {
                    // The request is built before the call; if the driver's registration or the
                    // check type cannot be resolved, the exception reaches the outer catch and
                    // nothing is sent or updated, leaving the row pending.
                    var envioWS = GerarXmlEnvioResultadoExame(pIntegMotMedSegSenior, pTransacao, plog);
                    try
                    {
                        // The endpoint is set per call to the URL chosen from the environment
                        // setting.
                        wsGsenior.Url = pUrlWebService;
                        pRetornoWS = wsGsenior.Resultados_3(ParametroSistema.UsuarioIntegracaoMedicinaSegurancaSenior, ParametroSistema.SenhaIntegracaoMedicinaSegurancaSenior, 0, envioWS);
                    }
                    catch (Exception ex)
                    {
                        // A transport or service fault returns early without updating the record,
                        // so it stays pending and is tried again on a later run within the
                        // five-day window.
                        plog.GravarLog(enuTipoLog.Error, ToString() + ".EnviarChecagemSistemaMedSegSenior.wsSenior", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                        return;
                    }

                    // A null response is ignored, which also leaves the record pending.
                    if (pRetornoWS != null)
                    {
                        // atualizar registro integração
                        ProcessarRetornoWSSenior(pIntegMotMedSegSenior, envioWS, pRetornoWS, pTransacao, plog);
                    }
                }

            }
            catch (Exception pException)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".EnviarChecagemSistemaMedSegSenior", null, null, null, null, null, null, null, null, null, null, null, null, null, null, pException, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Gerar xml do resultado de exame que deverá ser enviado a Medicina e Segurança Senior
        /// </summary>
        private resultadosExamesResultados3In GerarXmlEnvioResultadoExame(integracaomotoristamedsegsenior pIntegMotMedSegSenior, Transacao pTransacao, LogIncluir plog)
        {
            // Every value field is paired with its Specified flag set to true, which XML
            // serialization of the generated proxy types needs in order to emit those fields.
            resultadosExamesResultados3In pEnvioWS = new resultadosExamesResultados3In();
            // Dates use the dd/MM/yyyy pattern under pt-BR, so the text does not depend on the
            // server's culture.
            CultureInfo pCulturaDataSenior = new CultureInfo("pt-BR");

            pEnvioWS.numEmp = 1;
            pEnvioWS.numEmpSpecified = true;

            // Exame realizado no Motorista dono do certificado
            pEnvioWS.datRes = pIntegMotMedSegSenior.dtliberacao.ToString("dd/MM/yyyy", pCulturaDataSenior);
            using (cadastroRepositorio pCadastroRepositorio = new cadastroRepositorio(pTransacao.getContext()))
            {
                // The driver is looked up by cnpjcpfcodigo; without a match the exception aborts
                // the send for this record.
                var pCadastro = pCadastroRepositorio.Find(pIntegMotMedSegSenior.cnpjcpfcodigo);
                if (pCadastro == null)
                {
                    throw new Exception(String.Format("Não foi encontrado cadastro do motorista de cpf: {0}.", pIntegMotMedSegSenior.cnpjcpfcodigo));
                }

                // codFic prefers codigointegracao and falls back to codigosistemaexterno only when
                // the former is null or empty. If the chosen value is not a valid Int32, or is
                // null, the error is swallowed and codFic keeps its current value while still
                // being marked as specified. Example: " 123 " becomes 123 after Trim.
                if (!String.IsNullOrEmpty(pCadastro.codigointegracao))
                {
                    try { pEnvioWS.codFic = Convert.ToInt32(pCadastro.codigointegracao.Trim()); } catch { }
                }
                else
                {
                    try { pEnvioWS.codFic = Convert.ToInt32(pCadastro.codigosistemaexterno.Trim()); } catch { }
                }

                pEnvioWS.codFicSpecified = true;
            }

            //Exame foi realizado em qualquer lugar/Clinica
            pEnvioWS.oriExa = 1;
            pEnvioWS.oriExaSpecified = true;

            // Tipo/Codigo do Exame para Senior
            switch (pIntegMotMedSegSenior.tipochecagem)
            {
                // Maps the local check type to the exam code sent: 24 to 2, 25 to 3, 26 to 5 and
                // 27 to 4. Any other type throws, so that record is never sent and stays pending.
                case 24:
                    pEnvioWS.codExa = 2;
                    break;
                case 25:
                    pEnvioWS.codExa = 3;
                    break;
                case 26:
                    pEnvioWS.codExa = 5;
                    break;
                case 27:
                    pEnvioWS.codExa = 4;
                    break;
                default:
                    throw new Exception(String.Format("Tipo de checagem {0} não homologada.", pIntegMotMedSegSenior.tipochecagem));
            }
            pEnvioWS.codExaSpecified = true;

            // This and the fields below take the same fixed values for every record, so requests
            // differ only in the dates, codFic and codExa.
            pEnvioWS.codAte = 5;
            pEnvioWS.codAteSpecified = true;

            // The request date reuses the release date, the same value as datRes.
            pEnvioWS.datSol = pIntegMotMedSegSenior.dtliberacao.ToString("dd/MM/yyyy", pCulturaDataSenior);
            pEnvioWS.codOem = 9999;
            pEnvioWS.codOemSpecified = true;
            pEnvioWS.tipOpe = "I";
            pEnvioWS.sitExa = "R";
            pEnvioWS.tipExa = "R";
            pEnvioWS.codPar = 1;
            pEnvioWS.codParSpecified = true;
            pEnvioWS.norAlt = "N";

            return pEnvioWS;
        }

        /// <summary>
        /// Processar retorno do envio do resultado de checagem para a Senior, e atualizar situação envio do log de acordo com o retorno.
        /// </summary>
        private void ProcessarRetornoWSSenior(integracaomotoristamedsegsenior pIntegMotMedSegSenior, resultadosExamesResultados3In pEnvioWS, resultadosExamesResultados3Out pRetornoWS, Transacao pTransacao, LogIncluir plog)
        {
            // Both stay null if serialization fails, and the status update below still runs,
            // writing null XML columns.
            String xmlEnvio = null;
            String xmlRetorno = null;

            // Gravar XML Retorno
            try
            {
                // Serializar XML
                xmlEnvio = Serializacao.Serialize(pEnvioWS).OuterXml;
                xmlRetorno = Serializacao.Serialize(pRetornoWS).OuterXml;
            }
            catch (Exception pException)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarRetornoWSSenior.Serialize", ex: pException, pGravarEvento: true, pEventoWindowsFonte: EventoWindowsFonte, pEventoWindowsLog: EventoWindowsLog);
            }

            // Kept apart from serialization so that a serialization error does not prevent the
            // status from being recorded.
            try
            {
                // Atualizar Situação retorno na integração
                using (integracaomotoristamedsegseniorRepositorio pIntegraRepositorio = new integracaomotoristamedsegseniorRepositorio(pTransacao.getContext()))
                {
                    integracaomotoristamedsegsenior pIntegraBanco = new integracaomotoristamedsegsenior();
                    // The row is reloaded by id through a new repository, and only the columns
                    // listed in Atualizar are written.
                    pIntegraBanco = pIntegraRepositorio.Find(pIntegMotMedSegSenior.id);

                    // A null or empty erroExecucao, or one equal to OK in any letter case (for
                    // example "ok"), marks the row as 2; any other message sets 3 under the codFic
                    // check, otherwise situacaoenvio keeps its value while the message, dates and
                    // XML are still saved.
                    if (String.IsNullOrEmpty(pRetornoWS.erroExecucao) || pRetornoWS?.erroExecucao.ToUpper() == "OK")
                    {
                        pIntegraBanco.situacaoenvio = 2;
                    }
                    else if (pEnvioWS.codFic != null)
                    {
                        pIntegraBanco.situacaoenvio = 3;
                    }

                    // mensagemretorno receives the raw erroExecucao, which may be null on success.
                    pIntegraBanco.mensagemretorno = pRetornoWS.erroExecucao;
                    pIntegraBanco.dtenvio = DateTime.Now;
                    pIntegraBanco.dtalt = DateTime.Now;
                    pIntegraBanco.xmlenvio = xmlEnvio;
                    pIntegraBanco.xmlretorno = xmlRetorno;
                    pIntegraRepositorio.Atualizar(pIntegraBanco, new string[] { "situacaoenvio", "mensagemretorno", "dtenvio", "dtalt", "xmlenvio", "xmlretorno" });
                    pIntegraRepositorio.SaveAll();
                }
            }
            catch (Exception pException)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ProcessarRetornoWSSenior", ex: pException, pGravarEvento: true, pEventoWindowsFonte: EventoWindowsFonte, pEventoWindowsLog: EventoWindowsLog);
            }

        }

        #endregion Sistema Medicina e Segurança Senior

        #region Integração ZENRIVIK

        /// <summary>
        /// Thread de processamento para buscar e gerar requisições para a ZENRIVIK
        /// </summary>
        private void ThreadIntegracaoZENRIVIK(int pGrupo, int pEmpresa, int pFilial, int pUnidade)
        {
            try
            {
                // Each pass opens a fresh Transacao and LogIncluir, so one pass's context does not
                // carry over to the next.
                while (bNonStop)
                {
                    using (Transacao pTransacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.IDEEService, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        pTransacao.SetProcedureLog(plog.GravaLog);

                        try
                        {
                            // The four steps run in this fixed order on the same transaction; an
                            // exception escaping one step skips the remaining steps for this pass
                            // only, because the catch sits inside the loop.
                            ProcessarIntegracaoZENRIVIK(pTransacao, plog);
                            ProcessarIntegracaoZENRIVIK_CTeCancelado(pTransacao, plog);
                            ProcessarIntegracaoZENRIVIK_DownloadNFe(pTransacao, plog);
                            ProcessarIntegracaoZENRIVIK_UploadCTe(pTransacao, plog);

                        }
                        catch (Exception pException)
                        {
                            plog.GravarLog(enuTipoLog.Error, ToString() + ".ThreadIntegracaoZENRIVIK", ex: pException, pGravarEvento: true, pEventoWindowsFonte: EventoWindowsFonte, pEventoWindowsLog: EventoWindowsLog);
                        }
                    }

                    // The enable setting is read after each pass, so turning it off ends the
                    // thread once the current pass finishes, with no further sleep.
                    if (!ParametroSistema.HabilitarIntegracaoZENRIVIK)
                    {
                        break;
                    }

                    // bNonStop is checked again so that a stop requested during the pass ends the
                    // loop without waiting out the sleep interval from BuscaTempoPadrao.
                    if (bNonStop)
                    {
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoZENRIVIK));
                    }
                }
            }
            catch (Exception pException)
            {
                // Failures outside a pass, such as creating the transaction or the log, end the
                // thread and go straight to the Windows event log, since no LogIncluir is
                // available at that level.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, pDescricao: null, pTipoEvento: EventLogEntryType.Error, pException: pException);
            }
        }

        /// <summary>
        /// Processar a integração da ZENRIVIK
        /// </summary>
        /// <param name="pTransacao">Transação de integração</param>
        /// <param name="plog">Log de execução</param>
        public void ProcessarIntegracaoZENRIVIK(Transacao pTransacao, LogIncluir plog)
        {
            // Definir URL
            string urlWebService = ParametroSistema.AmbienteIntegracaoZENRIVIK == "producao" ? ParametroSistema.UrlProducaoWSCTeAutorizadoZENRIVIK : ParametroSistema.UrlHomologWSCTeAutorizadoZENRIVIK;

            try
            {
                // Token and user are both required; without them the pass ends with a warning
                // before any request is made.
                if (string.IsNullOrEmpty(ParametroSistema.AutenticacaoTokenZENRIVIK) || string.IsNullOrEmpty(ParametroSistema.AutenticacaoUsuarioZENRIVIK))
                {
                    string pMensagemErro = "Para efetuar a integração com a ZENRIVIK é necessário informar o usuário e token de autenticação.";
                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK", pMensagemErro);
                    return;
                }

                // The raw returned XML is stored through GravarRetornoZenrivik before the error
                // flag is checked, so failed calls are recorded as well.
                String xmlRequisicao = GerarRequisicaoEnvDocSub(pTransacao, plog, false);
                RetornoWebApiZENRIVIK retornoVBLOGWS = ConsumirWebApiZENRIVIK(urlWebService, xmlRequisicao, plog);
                GravarRetornoZenrivik(pTransacao, plog, (int)TipoConsultaZenrivik.UploadCteOrigem, xmlRequisicao, retornoVBLOGWS.xmlRetorno);

                if (!retornoVBLOGWS.erro)
                {
                    // Desserializar dados retornados
                    retDocSub retDocSub = retDocSub.Deserialize(retornoVBLOGWS.xmlRetorno);
                    // Only control code "001" leads to import; any other code is logged as a
                    // warning with its description and nothing is imported.
                    if (retDocSub != null && retDocSub.Control != null)
                    {
                        if (retDocSub.Control.Cod == "001")
                        {
                            foreach (Entidades.BrabeVio.ZENRIVIK.Seg seg in retDocSub.gZip.Seg)
                            {
                                foreach (grupoDoc grupoDoc in seg.grupoDoc)
                                {
                                    // Each document has its own try: on failure it is logged and
                                    // the break leaves the remaining documents of the current
                                    // segment, while later segments are still processed.
                                    try
                                    {
                                        // The CT-e XML has its namespace rewritten to the standard
                                        // CT-e namespace and is loaded back into the same
                                        // XmlDocument before it is passed to the importer.
                                        if (grupoDoc.xXMLCTe != null)
                                        {
                                            string xmlTransp = grupoDoc.xXMLCTe.InnerXml.Replace(@"http://www.controleembarque.com.br", @"http://www.portalfiscal.inf.br/cte");
                                            grupoDoc.xXMLCTe.LoadXml(xmlTransp);
                                        }

                                        // incluir xml
                                        String cChaveAcesso = IncluirXmlDocumentoEletronico(pTransacao, plog, ParametroSistema.GrupoImportacaoXmlZENRIVIK, ParametroSistema.EmpresaImportacaoXmlZENRIVIK, ParametroSistema.FilialImportacaoXmlZENRIVIK, grupoDoc.xXMLCTe, grupoDoc.NSU, 13, seg.xSeg, seg.CNPJSeg, seg.nApol, grupoDoc.ProtAver);

                                        // A tracking row is created only when none exists for this
                                        // access key, so importing the same CT-e again adds no
                                        // duplicate; new rows start with downloadxmlnfe 1 and the
                                        // awaiting-return subcontracting state.
                                        if (!String.IsNullOrEmpty(cChaveAcesso))
                                        {
                                            using (xmlintegracaovblogRepositorio pXmlintegracaovblogRepositorio = new xmlintegracaovblogRepositorio(pTransacao.getContext()))
                                            {
                                                xmlintegracaovblog pXmlextraido = pXmlintegracaovblogRepositorio.Get(x => x.chaveacessocte == cChaveAcesso).FirstOrDefault();
                                                if (pXmlextraido == null)
                                                {
                                                    pXmlextraido = new xmlintegracaovblog();
                                                    pXmlextraido.chaveacessocte = cChaveAcesso;
                                                    pXmlextraido.downloadxmlnfe = 1;
                                                    pXmlextraido.enviarctesubcontratacao = (int)SubcontratacaoZenrivik.AAguardarRetornoZenrivik;
                                                    pXmlextraido.dtinc = DateTime.Now;
                                                    pXmlintegracaovblogRepositorio.Adicionar(pXmlextraido);
                                                    pXmlintegracaovblogRepositorio.SaveAll();
                                                }
                                            }
                                        }

                                        // Atualizar última NSU importada
                                        if (!string.IsNullOrEmpty(grupoDoc.NSU))
                                        {
                                            using (gerenciamentoservico_parametroRepositorio pGerenciamentoServico_ParametroRepositorio = new gerenciamentoservico_parametroRepositorio(pTransacao.getContext()))
                                            {
                                                // A missing parameter row or a non-numeric NSU is
                                                // logged here without the break used for import
                                                // failures, so the next document is still processed.
                                                try
                                                {
                                                    gerenciamentoservico_parametro pGerenciamentoServico_ParametroUltimaNSUImportada = pGerenciamentoServico_ParametroRepositorio.Find((int)enuParametro.AIE_Empresa, "UltimaNSUImportadaZENRIVIK");

                                                    Int64 nNSU = Convert.ToInt64(grupoDoc.NSU);
                                                    Int64 nNSUUltimaNSUImportada = Convert.ToInt64(pGerenciamentoServico_ParametroUltimaNSUImportada.valorparametro);

                                                    if (nNSU > nNSUUltimaNSUImportada)
                                                    {
                                                        pGerenciamentoServico_ParametroUltimaNSUImportada.valorparametro = grupoDoc.NSU;
                                                        pGerenciamentoServico_ParametroRepositorio.Atualizar(pGerenciamentoServico_ParametroUltimaNSUImportada, new string[] { "valorparametro" });
                                                        pGerenciamentoServico_ParametroRepositorio.SaveAll();

                                                        ParametroSistema.UltimaNSUImportadaZENRIVIK = grupoDoc.NSU;
                                                    }
                                                }
                                                catch (Exception pException)
                                                {
                                                    plog.GravarLog(enuTipoLog.Error, ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK", pContexto: grupoDoc.xXMLCTe?.InnerText, pChaveAcesso: grupoDoc.NSU, ex: pException, pEventoWindowsFonte: EventoWindowsFonte, pEventoWindowsLog: EventoWindowsLog);
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception pException)
                                    {
                                        plog.GravarLog(enuTipoLog.Error, ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK", pContexto: grupoDoc.xXMLCTe?.InnerText, pChaveAcesso: grupoDoc.NSU, ex: pException, pEventoWindowsFonte: EventoWindowsFonte, pEventoWindowsLog: EventoWindowsLog);
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            string pMensagemErro = string.Format("Código retorno webservice upload CTe: {0}; Mensagem: {1}", retDocSub.Control.Cod, retDocSub.Control.xDesc);
                            plog.GravarLog(enuTipoLog.Warning, ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK", pMensagemErro);
                        }
                    }
                }
            }
            catch (Exception pException)
            {
                // Catches failures outside the per-document handling, such as building the
                // request, calling the API or deserializing the reply, so ThreadIntegracaoZENRIVIK
                // continues with the following steps.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ExecutarProcedimentoIntegracaoZENRIVIK", ex: pException, pGravarEvento: true, pEventoWindowsFonte: EventoWindowsFonte, pEventoWindowsLog: EventoWindowsLog);
            }
        }

        #endregion
    }
}
