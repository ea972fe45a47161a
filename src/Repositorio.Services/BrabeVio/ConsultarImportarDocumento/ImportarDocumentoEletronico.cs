/*
 * Background routines of the document import service share one setup. Each opens a Transacao,
 * builds a LogIncluir on its context, and registers that logger's GravaLog as the transaction's
 * log procedure before doing any work. ThreadMULTICTE makes a single pass over the active MultiCTe
 * integrations and routes each by tipointegracao. ThreadIntegracaoMedSegSenior repeats its work,
 * with a fresh transaction per pass, until bNonStop clears or the integration is disabled.
 * BuscarConfigImportacao finds the import configuration for a filial. CancelarDocumentoImportado
 * runs the database cancel function for each XML marked for cancellation and reports each result
 * through GravaLogImportacaoDocumento.
 */
namespace Repositorio.Services.BrabeVio
{
    using System;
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

    public partial class ConsultarImportarDocumento
    {
        /// <summary>
        /// Thread da integração MultiCTe: baixa os CT-e (tipointegracao 1) e os MDF-e (tipointegracao 3) de cada integração ativa.
        /// </summary>
        private void ThreadMULTICTE(int pGrupo, int pEmpresa, int pFilial, int pUnidade)
        {
            // Any exception escaping the loop, including one from a single integration's
            // processing, ends the pass for all remaining integrations. It is written only to the
            // Windows event log.
            try
            {
                // One transaction and context serve every integration in the pass; the repository
                // and both processing methods receive it.
                using (Transacao tCore = new Transacao())
                {
                    LogIncluir plog = new LogIncluir(enuCodigoServico.IDEEService, EventoWindowsLog, EventoWindowsFonte, tCore.getContext());
                    // Handing the transaction plog.GravaLog lets the transaction and the
                    // processors write through the same LogIncluir.
                    tCore.SetProcedureLog(plog.GravaLog);

                    using (integracaoxmlemitidoterceiro_xmlRepositorio rep = new integracaoxmlemitidoterceiro_xmlRepositorio(tCore.getContext()))
                    {
                        // ToList reads every matching integration before processing starts, so the
                        // processors can use the same context inside the loop. The filter keeps
                        // only tipointegracao 1 and 3, so the else branch handles exactly type 3.
                        foreach (var integxmlemitxml in rep.Get(x => (x.tipointegracao == 1 || x.tipointegracao == 3) && x.ativo == 1).ToList())
                        {
                            if (integxmlemitxml.tipointegracao == 1)
                                ProcessarImportacaoMULTICTE_ImportarXMLCTe_Versao1(integxmlemitxml, tCore, plog);
                            else
                                ProcessarImportacaoMULTICTE_ImportarXMLMDFe_Versao1(integxmlemitxml, tCore, plog);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// Thread de processamento da integração com o sistema de Medicina e Segurança Senior
        /// </summary>
        private void ThreadIntegracaoMedSegSenior(int pGrupo, int pEmpresa, int pFilial, int pUnidade)
        {
            try
            {
                // Each pass gets its own Transacao, disposed before the sleep, so nothing from a
                // failed pass's context carries into the next one.
                while (bNonStop)
                {
                    using (Transacao pTransacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.IDEEService, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        pTransacao.SetProcedureLog(plog.GravaLog);

                        // Errors from the integration itself are logged through plog and the loop
                        // goes on. Only failures outside this block, such as creating the
                        // transaction or the logger, reach the outer catch and end the thread.
                        try
                        {
                            ProcessarIntegracaoSistemaMedicinaSegurancaSenior(pTransacao, plog);
                        }
                        catch (Exception pException)
                        {
                            plog.GravarLog(enuTipoLog.Error, ToString() + ".ThreadIntegracaoMedSegSenior", pException, true, EventoWindowsLog, EventoWindowsFonte);
                        }
                    }

                    // The setting is read only after a pass. A thread started while the
                    // integration is disabled therefore still runs one pass before leaving.
                    if (!ParametroSistema.HabilitarIntegracaoMedicinaSegurancaSenior)
                        break;

                    // Checked again so that a stop requested during the pass exits at once instead
                    // of sleeping first. The wait comes from BuscaTempoPadrao applied to the
                    // configured processing time.
                    if (bNonStop)
                        Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamentoMedicinaSegurancaSenior));
                }
            }
            catch (Exception pException)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, pException);
            }
        }

        /// <summary>
        /// Configuração de importação (unidade e usuário emissor) da filial para o tipo de documento do XML; nula quando não há.
        /// </summary>
        private integracaoxmlemitidoterceiro_documento BuscarConfigImportacao(int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, xmldocumentoeletronico pXml, Transacao pTransacao, LogIncluir plog)
        {
            using (integracaoxmlemitidoterceiro_documentoRepositorio rep = new integracaoxmlemitidoterceiro_documentoRepositorio(pTransacao.getContext()))
            {
                // When several configurations match the document type, grupo, empresa and filial,
                // the one with the lowest id wins. The unidade comes from the configuration, not
                // from the filter.
                var config = rep.Get(x => x.tipodocumento == pTipoDocumento && x.grupo == pGrupo && x.empresa == pEmpresa && x.filial == pFilial).OrderBy(x => x.id).FirstOrDefault();
                // A missing configuration only produces a warning carrying the emitter's CNPJ/CPF
                // and the access key from pXml. The caller gets null and must check for it.
                if (config == null)
                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".BuscarConfigImportacao", "Configuração de importação não encontrada.", null, pTipoDocumento, pGrupo, pEmpresa, pFilial,
                        null, null, null, null, pXml.cnpjcpfcodigoemissor, null, pXml.chaveacesso);
                return config;
            }
        }

        /// <summary>
        /// Registra no log do serviço o resultado da geração (ou do cancelamento) do documento de um XML importado.
        /// </summary>
        private void GravaLogImportacaoDocumento(Transacao pTransacao, bool pErro, int pTipoDocumento, LogIncluir plog, string pMensagem, int? pGrupo, int? pEmpresa, int? pFilial,
            int? pUnidade, int? pDiferenciadornumero, int? pSerie, int? pNumero, string pChaveAcesso)
        {
            // pErro chooses Error or Debug, so successful generations appear only at debug level.
            // The null arguments are log fields this routine does not fill.
            plog.GravarLog(pErro ? enuTipoLog.Error : enuTipoLog.Debug, ToString() + ".GravaLogImportacaoDocumento", pMensagem, null, pTipoDocumento, pGrupo, pEmpresa, pFilial,
                pUnidade, pDiferenciadornumero, pSerie, pNumero, null, null, pChaveAcesso);
        }

        /// <summary>
        /// Cancela os documentos gerados dos XMLs do tipo cujo cancelamento foi recebido (cancelardocumentoidee) desde a data do filtro.
        /// </summary>
        private void CancelarDocumentoImportado(Transacao pTransacao, LogIncluir plog, int pTipoDocumento, DateTime pDtInclusaoFiltro)
        {
            using (xmldocumentoeletronicoRepositorio repo = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
            {
                // Selects XMLs of the type that are marked for cancellation, whose document was
                // already generated, and whose dtalt is on or after the filter. For example, with
                // a filter of yesterday at 00:00, an XML changed this morning is included and one
                // changed two days ago is not. ToList loads them all before any cancel function
                // runs on the same context.
                foreach (xmldocumentoeletronico xml in repo.Get(x => x.tipodocumento == pTipoDocumento && x.cancelardocumentoidee == (int)enuCancelarDocumentoIDEE.Sim &&
                    x.geradodocumentoidee == (int)enuGeradoDocumentoIDEE.Sim && x.dtalt >= pDtInclusaoFiltro).ToList())
                {
                    // Each XML has its own try. An exception on one is logged with its access key,
                    // and the loop moves on to the next.
                    try
                    {
                        using (fnc_cancelar_documento_importadoxmlFuncao funcao = new fnc_cancelar_documento_importadoxmlFuncao(pTransacao.getContext()))
                        {
                            // The database function receives the cancellation date, protocol and
                            // reason stored on the XML and returns an erro flag with a message.
                            var retorno = funcao.Executar(pTipoDocumento, xml.chaveacesso, xml.dtcancelamento, xml.numeroprotocolocancelamento, xml.motivocancelamento);
                            // The function's erro result, not an exception, decides whether this
                            // is logged as an error. Unidade, series and number are not known here
                            // and go as null.
                            GravaLogImportacaoDocumento(pTransacao, retorno.erro, pTipoDocumento, plog, retorno.mensagem, xml.grupo, xml.empresa, xml.filial, null, null, null, null, xml.chaveacesso);
                        }
                    }
                    catch (Exception ex)
                    {
                        plog.GravarLog(enuTipoLog.Error, ToString() + ".CancelarDocumentoImportado", pChaveAcesso: xml.chaveacesso, ex: ex, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                    }
                }
            }
        }
    }
}
