/*
 * Imports documents issued by third parties from stored XMLs, then runs cancellation for imported
 * documents. ProcessarImportarDocumentoEletronicoEmitido groups the integration configuration rows
 * by document type and branch, then looks up each branch. It selects the pending XMLs whose issuer
 * CNPJ matches that branch and hands each one to ImportaXmlConhecimento or
 * ImportaXmlNotaFiscalSaida by type. Both importers run a database function and record its outcome
 * through GravaLogImportacaoDocumento and GravarLogErroImportacaoEmissaoTerceiro; only the CTe
 * path goes on to AverbacaoDocumento on success. CancelaDocumentosImportados runs last with the
 * same inclusion date cutoff.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.Services.Maintenance;
using Repositorio.DAL.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Entidades.Funcoes;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Util;

namespace Repositorio.Services.BrabeVio
{
    public partial class ConsultarImportarDocumento
    {
        /// <summary>
        /// Errors are caught at two levels: a catch around each XML keeps one bad document from
        /// stopping the rest, while the outer catch logs and ends the whole run. An error caught by
        /// the outer catch also skips the cancellation step at the end.
        /// </summary>
        public void ProcessarImportarDocumentoEletronicoEmitido(Transacao pTransacao, LogIncluir plog)
        {
            // Sets how far back XMLs are considered. For example, with DiaAnteriorGerarDocumento =
            // 3, only XMLs whose dtinc is at or after the current moment minus three days are
            // imported, and the same cutoff is later used for cancellation.
            DateTime dtInclusaoFiltro;

            try
            {
                //pre condições
                dtInclusaoFiltro = DateTime.Now.AddDays(ParametroSistema.DiaAnteriorGerarDocumento * -1);

                using (integracaoxmlemitidoterceiro_documentoRepositorio integracaoRepo = new integracaoxmlemitidoterceiro_documentoRepositorio(pTransacao.getContext()))
                {
                    // The whole configuration table is loaded into memory once. When it has no
                    // rows the import loop is skipped, but CancelaDocumentosImportados below still
                    // runs.
                    List<integracaoxmlemitidoterceiro_documento> integracaoxmlemitidoterceiro_documento = integracaoRepo.GetAll().ToList();

                    //busca os dados da tabela integracaoxmlemitidoterceiro_documento 
                    if (integracaoxmlemitidoterceiro_documento.Count() > 0)
                    {
                        //carrega a tabela principal, agrupando para rodar o agrupamento de filial em bloco, 
                        //menos consultas e mais rapidez
                        foreach (var config in integracaoxmlemitidoterceiro_documento.GroupBy(x => new { x.tipodocumento, x.grupo, x.empresa, x.filial })
                        .Select(y => new { TipoDocumento = y.Key.tipodocumento, Grupo = y.Key.grupo, Empresa = y.Key.empresa, Filial = y.Key.filial, config = y }))
                        {
                            //pegar os dados da filial... e já disponibilizar a compania_configuracao por meio do grupo, empresa e filial.
                            var filial = new Repositorio.Entidades.Repositorios.filial();
                            // The branch is looked up once per group rather than once per row,
                            // because grouping by tipodocumento, grupo, empresa and filial
                            // collapses configuration rows that share that key.
                            using (filialRepositorio filRepositorio = new filialRepositorio(pTransacao.getContext()))
                            {
                                filial = filRepositorio.Find(config.Grupo, config.Empresa, config.Filial);

                                // A missing branch aborts only this group: the continue moves on
                                // to the next type and branch combination without reading any of
                                // its XMLs.
                                if (filial == null)
                                {
                                    plog.GravarLog(enuTipoLog.Erro, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo",
                                    "Processo Abortado! Filial não encontrada.",
                                    pGrupo: config.Grupo,
                                    pEmpresa: config.Empresa,
                                    pFilial: config.Filial);
                                    continue;
                                }//fim filial null
                            }//fim filrepositorio
                            //FIM VALIDAÇÃO


                            using (xmldocumentoeletronicoRepositorio repo = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                            {
                                //xmls que não foram gerados ainda e pertençam ao tipo de documento que a filial esteja parametrizado.
                                foreach (xmldocumentoeletronico xml in repo.Get(x => x.tipodocumento == config.TipoDocumento &&
                                    x.cnpjcpfcodigoemissor == filial.cnpj &&
                                    x.geradodocumentoidee == (int)enuGeradoDocumentoIDEE.Nao &&
                                    x.emissaoterceiro == (int)enuIntegracaoTerceiro.Terceiro &&
                                    x.dtinc >= dtInclusaoFiltro).ToList())
                                {
                                    // Each XML gets its own try so that a failure is logged
                                    // against its access key and the loop carries on with the next
                                    // XML.
                                    try
                                    {
                                        //busca os dados da config e grupo, empresa, filial, tipodoc da empresa pelo cnpj emitente do xml
                                        var config_importacao = BuscarConfigImportacao(config.TipoDocumento, filial.grupo, filial.empresa, filial.codigo, xml, pTransacao, plog);

                                        // An XML with no import configuration is skipped with no
                                        // further logging in this method.
                                        if (config_importacao == null)
                                            continue;

                                        //verificar isso ai documento eletronico, 
                                        //grupo, empresa, filial, unidade, usuarioemissor, chaveacesso, id
                                        switch (xml.tipodocumento)
                                        {
                                            // Only CTe and NFSAutonomo are dispatched. An XML of
                                            // any other configured type falls through the switch
                                            // and is neither imported nor logged here.
                                            case (int)enuTipoDocumento.CTe:
                                                ImportaXmlConhecimento(pTransacao, plog, config_importacao.grupo, config_importacao.empresa, config_importacao.filial, config_importacao.unidade,
                                                    config_importacao.usuarioemissor, xml.chaveacesso, config_importacao.id);
                                                break;
                                            case (int)enuTipoDocumento.NFSAutonomo:
                                                ImportaXmlNotaFiscalSaida(pTransacao, plog, config_importacao.grupo, config_importacao.empresa, config_importacao.filial, config_importacao.unidade,
                                                    config_importacao.usuarioemissor, xml.chaveacesso, config_importacao.id);
                                                break;
                                        }
                                    }
                                    catch (Exception exception)
                                    {
                                        // Records the exception in the general log, keyed by the
                                        // XML access key and passing the Windows event log name
                                        // and source.
                                        plog.GravarLog(enuTipoLog.Erro, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo",
                                        pChaveAcesso: xml.chaveacesso,
                                        ex: exception,
                                        pEventoWindowsLog: EventoWindowsLog,
                                        pEventoWindowsFonte: EventoWindowsFonte);

                                        switch (xml.tipodocumento)
                                        {
                                            case (int)enuTipoDocumento.CTe:
                                                // The failure is also written to the third-party
                                                // integration log with pErro forced to true. Unit
                                                // and document number are not known at this point,
                                                // so nulls are passed and the unit falls back to 1
                                                // inside that method.
                                                GravarLogErroImportacaoEmissaoTerceiro(pTransacao, plog, true,
                                                    (int)enuTipoDocumento.CTe, xml.grupo, xml.empresa, xml.filial, null, null, null, null, xml.chaveacesso, exception.Message);
                                                break;
                                            case (int)enuTipoDocumento.NFSAutonomo:
                                                GravarLogErroImportacaoEmissaoTerceiro(pTransacao, plog, true,
                                                    (int)enuTipoDocumento.NFSAutonomo, xml.grupo, xml.empresa, xml.filial, null, null, null, null, xml.chaveacesso, exception.Message);
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }//fim if grupo dos tipos dos docs agrupados por filial...  
                }

                //cancela os documentos do cliente por meio dos Xmls no banco de dados xmldocumentoeletronico
                CancelaDocumentosImportados(pTransacao, plog, dtInclusaoFiltro);
            }
            catch (Exception exception)
            {
                // Any error outside the per-XML catch ends the run here with pGravarEvento set,
                // for example a failed branch lookup or a failing write in the per-XML catch
                // itself. In that case CancelaDocumentosImportados is not reached.
                plog.GravarLog(enuTipoLog.Erro, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo",
                ex: exception, pGravarEvento: true,
                pEventoWindowsLog: EventoWindowsLog,
                pEventoWindowsFonte: EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Imports one CTe XML by running the database function with the configuration keys, the
        /// user and the access key. The result is then logged twice: the general log uses the keys
        /// returned by the function, and the integration error log uses the configuration keys
        /// passed in.
        /// </summary>
        private void ImportaXmlConhecimento(Transacao pTransacao, LogIncluir plog, int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pUsuarioemissor, string pChaveacesso, int pId)
        {
            using (fnc_conhecimento_importarxml_gerarcteFuncao funcao = new fnc_conhecimento_importarxml_gerarcteFuncao(pTransacao.getContext()))
            {
                fnc_conhecimento_importarxml_gerarcte retornoLog = funcao.Executar(pGrupo, pEmpresa, pFilial, pUnidade, pUsuarioemissor, pChaveacesso, pId);

                GravaLogImportacaoDocumento(pTransacao, retornoLog.erro, (int)enuTipoDocumento.CTe, plog, retornoLog.mensagem, retornoLog.grupo, retornoLog.empresa, retornoLog.filial, retornoLog.unidade,
                retornoLog.diferenciadornumero, retornoLog.serie, retornoLog.numero, pChaveacesso);

                GravarLogErroImportacaoEmissaoTerceiro(pTransacao, plog, retornoLog.erro, (int)enuTipoDocumento.CTe,
                pGrupo, pEmpresa, pFilial, pUnidade, retornoLog.diferenciadornumero, retornoLog.serie, retornoLog.numero, pChaveacesso, retornoLog.mensagem);

                // Insurance registration runs only after a successful import. It relies on the
                // function returning grupo, empresa, filial, unidade, diferenciadornumero, serie
                // and numero when erro is false, because .Value on a null throws
                // InvalidOperationException, which the caller's per-XML catch would then log.
                if (!retornoLog.erro)
                    AverbacaoDocumento(pTransacao, plog, (int)enuTipoDocumento.CTe, retornoLog.grupo.Value, retornoLog.empresa.Value, retornoLog.filial.Value, retornoLog.unidade.Value,
                    retornoLog.diferenciadornumero.Value, retornoLog.serie.Value, retornoLog.numero.Value, pChaveacesso);
            }
        }

        /// <summary>
        /// Writes to the third-party integration log only when pErro is true. For a successful
        /// result the type description is still looked up, but nothing is written. The document
        /// type must exist, because descricao is read directly from the Find result.
        /// </summary>
        private void GravarLogErroImportacaoEmissaoTerceiro(Transacao pTransacao, LogIncluir plog,
            bool pErro, int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, int? pUnidade, int? pDiferenciadornumero, int? pSerie, int? pNumero,
            string pChaveacesso, string pMensagemErro)
        {
            using (tipodocumentoRepositorio tpRepo = new tipodocumentoRepositorio(pTransacao.getContext()))
            {
                var descricao_tipo = tpRepo.Find(pTipoDocumento).descricao;

                using (Repositorio.DAL.Funcoes.fnc_integracaoxmlemitidoterceiro_log func = new Repositorio.DAL.Funcoes.fnc_integracaoxmlemitidoterceiro_log(pTransacao.getContext()))
                {
                    if (pErro)
                    {
                        var mensagem_erro = string.Format("Ocorreu um erro ao gerar o documento {0}, Chave de Acesso: {1}, Erro: {2}.", descricao_tipo, pChaveacesso, pMensagemErro);

                        // A null unit is written as unit 1, which is the case when the caller's
                        // catch has no unit to pass.
                        func.Executar(pGrupo, pEmpresa, pFilial, pUnidade == null ? 1 : pUnidade.Value, pChaveacesso, mensagem_erro);
                    }
                }//fim using fnc
            }//fim using tipo doc repositorio
        }

        /// <summary>
        /// Follows the same flow as ImportaXmlConhecimento for NFSAutonomo documents, but with no
        /// insurance registration step after a successful import.
        /// </summary>
        private void ImportaXmlNotaFiscalSaida(Transacao pTransacao, LogIncluir plog, int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pUsuarioemissor, string pChaveacesso, int pId)
        {
            using (Repositorio.DAL.Funcoes.fnc_integracaoxmlemitidoterceiro notafiscalsaida = new Repositorio.DAL.Funcoes.fnc_integracaoxmlemitidoterceiro(pTransacao.getContext()))
            {
                fnc_notafiscalsaida_importarxml_gerarnfs retornoLog = notafiscalsaida.Executar(pGrupo, pEmpresa, pFilial, pUnidade, pUsuarioemissor, pChaveacesso, pId);

                GravaLogImportacaoDocumento(pTransacao, retornoLog.erro, (int)enuTipoDocumento.NFSAutonomo, plog, retornoLog.mensagem, retornoLog.grupo, retornoLog.empresa, retornoLog.filial, retornoLog.unidade,
                retornoLog.diferenciadornumero, retornoLog.serie, retornoLog.numero, pChaveacesso);

                GravarLogErroImportacaoEmissaoTerceiro(pTransacao, plog, retornoLog.erro, (int)enuTipoDocumento.NFSAutonomo, pGrupo, pEmpresa, pFilial, pUnidade, retornoLog.diferenciadornumero,
                retornoLog.serie, retornoLog.numero, pChaveacesso, retornoLog.mensagem);
            }
        }

        /// <summary>
        /// Looks for the first insurance registration record with the Averbação event for the exact
        /// document key: type, grupo, empresa, branch, unit, number differentiator, series and
        /// number. If one exists it is sent to the web service; otherwise a warning is logged.
        /// Unlike the other repositories here, this one is built from plog.GravaLog rather than
        /// from pTransacao.getContext().
        /// </summary>
        private void AverbacaoDocumento(Transacao pTransacao, LogIncluir plog, int pTipoDocumento, int pGrupo, int pEmpresa, int pFilial, int pUnidade, int pDiferenciadornumero, int pSerie, int pNumero, string pChaveAcesso)
        {
            using (averbacaoseguroRepositorio averbacaoRepo = new averbacaoseguroRepositorio(plog.GravaLog))
            {
                var averbacao = averbacaoRepo.Get(x => x.tipodocumento == pTipoDocumento
                && x.grupo == pGrupo
                && x.empresa == pEmpresa
                && x.filialdocumento == pFilial
                && x.unidadedocumento == pUnidade
                && x.diferenciadornumerodocumento == pDiferenciadornumero
                && x.seriedocumento == pSerie
                && x.numerodocumento == pNumero
                && x.evento == (int)enuTipoEvento.Averbação).FirstOrDefault();

                if (averbacao != null)
                {
                    using (empresa_configuracaoRepositorio empresaconfigRepo = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                    {
                        // The company configuration supplies
                        // chaveacessowebservicedocumentoeletronico, which is passed to the web
                        // service call. It is looked up by the registration's own grupo and
                        // empresa.
                        var apikeyempresa = empresaconfigRepo.Find(averbacao.grupo, averbacao.empresa);

                        Repositorio.Services.Averbacao.Averbacao averbacaorepositorio = new Repositorio.Services.Averbacao.Averbacao();

                        // The service URL is the EDIWS_RaizUrl root with a fixed path appended by
                        // plain concatenation, so the root must already end with a separator. The
                        // registration is identified to the service by grupo, empresa and its
                        // sequencia.
                        Repositorio.Services.Averbacao.Averbacao.retornoaverbardocumento retorno = averbacaorepositorio.AverbarDocumento(ParametroSistema.EDIWS_RaizUrl + "DrateVio/EDIWS/Averbacao.asmx",
                            apikeyempresa.chaveacessowebservicedocumentoeletronico, averbacao.grupo, averbacao.empresa, averbacao.sequencia);

                        // The service result decides whether anything is logged and supplies the
                        // log type, routine and message. When gravarlog is false the outcome of
                        // the call is not recorded here.
                        if (retorno.gravarlog)
                        {
                            plog.GravarLog(retorno.tipolog, retorno.rotina, retorno.mensagem, pTipoDocumento: pTipoDocumento,
                            pGrupo: pGrupo, pEmpresa: pEmpresa, pFilial: pFilial, pUnidade: pUnidade, pDiferenciadorNumero: pDiferenciadornumero, pSerie: pSerie, pNumeroSequencia: pNumero);
                        }
                    }
                }
                else
                {
                    // With no registration record the import itself still stands; only a warning
                    // carrying the full document key is logged, and no web service call is made.
                    var msg = string.Format("Averbação de seguro não encontrada para o documento, Grupo: {0}, Empresa: {1}, Filial: {2}, Unidade: {3}, DiferenciadorNumero: {4}, Serie: {5}, Numero: {6}.",
                        pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadornumero, pSerie, pNumero);

                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo",
                    pMensagem: msg,
                    pGrupo: pGrupo, pEmpresa: pEmpresa, pFilial: pFilial, pUnidade: pUnidade,
                    pChaveAcesso: pChaveAcesso);
                }
            }
        }

        /// <summary>
        /// Calls CancelarDocumentoImportado once per document type code in the fixed list, in
        /// order, each with the same inclusion date cutoff that the import used.
        /// </summary>
        private void CancelaDocumentosImportados(Transacao pTransacao, LogIncluir plog, DateTime pDtInclusaoFiltro)
        {
            // These codes are written here and not read from the integration configuration table,
            // so the set of types cancelled does not follow that table's rows.
            var tiposDocumento = new int[] { 6, 12, 142 };

            foreach (var tipos_doc in tiposDocumento)
            {
                CancelarDocumentoImportado(pTransacao, plog, tipos_doc, pDtInclusaoFiltro);
            }
        }
    }//FIM CLASSE
}//FIM NAMESPACE
