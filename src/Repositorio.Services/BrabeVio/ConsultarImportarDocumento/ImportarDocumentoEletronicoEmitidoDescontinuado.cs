/*
 * Builds documents from recently imported CTe XML rows and cancels documents built earlier from
 * such rows, registering insurance endorsements along the way. For each of three import types, one
 * repository over the transaction's context first selects ungenerated XML rows inside a day window
 * and calls a database function to generate each document, then finds its endorsement record and
 * sends it to a web service. A second pass over the same type selects rows flagged for
 * cancellation, finds the matching conhecimento and runs a cancellation procedure, endorsing again
 * when the procedure's result asks for it. Outcomes go to the shared log, and a failure on one row
 * is logged without stopping the rows after it.
 */
using System;
using System.Linq;
using System.Net.Http;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.DAL.Utils;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Entidades.Repositorios.Utils;
using Repositorio.Services.Averbacao;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using DrateVio.Tools.Helpers;
using Repositorio.Util;

namespace Repositorio.Services.BrabeVio
{
    public partial class ConsultarImportarDocumento
    {
        /// <summary>
        /// Every repository and database function here is built on pTransacao's context, so all
        /// reads and writes share that context; plog receives every success, error and exception,
        /// and no exception leaves the method because of the outer catch.
        /// </summary>
        public void ProcessarImportarDocumentoEletronicoEmitido_Descontinuado(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // The window is computed once and used by both passes of every import type. If
                // DiaAnteriorGerarDocumento is 3, rows count when their date is no earlier than
                // this moment three days back, with the current time of day kept.
                DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorGerarDocumento);

                // The three import types are handled one after another in this order, each with
                // its own generation pass followed by its own cancellation pass.
                int[] tipoInclusaoFiltro = new int[] { (int)enumTipoInclusao.Importar_XML_CTeOS, (int)enumTipoInclusao.Importar_XML_CTe, (int)enumTipoInclusao.Importar_XML_CTeSimplificado };
                for (int t = 0; t < tipoInclusaoFiltro.Length; ++t)
                {
                    int tipoInclusao = tipoInclusaoFiltro[t];

                    // One repository serves both passes for the current import type and is
                    // disposed before the next type starts.
                    using (xmldocumentoeletronicoRepositorio bdxmldocumentoeletronicoRepositorio = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                    {
                        // Only CTe rows of the current import type that are still marked as not
                        // generated and whose inclusion date is inside the window are taken.
                        // ToList loads them all first, so the loop runs over a fixed list while
                        // the calls inside use the same context.
                        foreach (xmldocumentoeletronico xmlDoc in bdxmldocumentoeletronicoRepositorio.Get(x => x.tipoinclusao == tipoInclusao && x.tipodocumento == (int)enumTipoDocumento.CTe
                                                                                                                   && x.geradodocumentoidee == (int)enumOpcaoSN.Nao
                                                                                                                   && x.dtinc >= dtInclusaoFiltro).ToList())
                        {
                            // Each row has its own try, so an exception on one row is logged at
                            // the catch below and the loop goes on with the next row.
                            try
                            {
                                filial filial = null;
                                using (filialRepositorio bdfilialRepositorio = new filialRepositorio(pTransacao.getContext()))
                                {
                                    // The emitter's CNPJ or CPF must match an active branch; if
                                    // several match, the first one returned is used.
                                    filial = bdfilialRepositorio.Get(x => x.cnpj == xmlDoc.cnpjcpfcodigoemissor && x.ativoinativo == (int)enumOpcaoSN.Sim).FirstOrDefault();
                                    if (filial == null)
                                    {
                                        // A row with no active branch is skipped and nothing is
                                        // logged for it.
                                        continue;
                                    }
                                }

                                // The import settings are looked up by document type and the
                                // branch's group, company and code, with the XML row also passed;
                                // a null result skips the row without a log entry.
                                integracaoxmlemitidoterceiro_documento parametroGerar = BuscarConfigImportacao((int)enumTipoDocumento.CTe, filial.grupo, filial.empresa, filial.codigo, xmlDoc, pTransacao, plog);
                                if (parametroGerar == null)
                                {
                                    continue;
                                }

                                using (fnc_conhecimento_importarxml_gerarcteFuncao fncImportarGerarCteFuncao = new fnc_conhecimento_importarxml_gerarcteFuncao(pTransacao.getContext()))
                                {
                                    // Group, company, branch, unit and issuing user come from the
                                    // import settings, not from the branch row, and the settings'
                                    // id is passed with the access key. The result carries the
                                    // generated document's key (group through number), which the
                                    // log and the endorsement lookup below rely on.
                                    fnc_conhecimento_importarxml_gerarcte retorno = fncImportarGerarCteFuncao.Executar(parametroGerar.grupo, parametroGerar.empresa, parametroGerar.filial, parametroGerar.unidade, parametroGerar.usuarioemissor, xmlDoc.chaveacesso, parametroGerar.id);
                                    if (!retorno.erro)
                                    {
                                        string mensagemLog = string.Format("Gerado documento com sucesso, Grupo: {0}, Empresa: {1}, Filial: {2}, Unidade: {3}, DiferenciadorNumero: {4}, Serie: {5}, Numero: {6}.",
                                                                                            retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero);
                                        // The success entry carries the full document key and the
                                        // access key, so it can be traced from either side.
                                        plog.GravarLog(enuTipoLog.Debug, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo", mensagemLog, null, (int)enumTipoDocumento.CTe, retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero, null, null, xmlDoc.chaveacesso);

                                        #region LOGICA DA AVERBACAO
                                        using (averbacaoseguroRepositorio bdaverbacaoseguroRepositorio = new averbacaoseguroRepositorio(pTransacao.getContext()))
                                        {
                                            // The endorsement record is matched on every part of
                                            // the new document's key, with branch and unit
                                            // compared against its filialdocumento and
                                            // unidadedocumento columns, and restricted to the
                                            // EmitirCTe event.
                                            averbacaoseguro averbacaoSeguro = bdaverbacaoseguroRepositorio.Get(x => x.tipodocumento == (int)enumTipoDocumento.CTe
                                                                                                                   && x.grupo == retorno.grupo
                                                                                                                   && x.empresa == retorno.empresa
                                                                                                                   && x.filialdocumento == retorno.filial
                                                                                                                   && x.unidadedocumento == retorno.unidade
                                                                                                                   && x.diferenciadornumerodocumento == retorno.diferenciadornumero
                                                                                                                   && x.seriedocumento == retorno.serie
                                                                                                                   && x.numerodocumento == retorno.numero
                                                                                                                   && x.evento == (int)enumAverbacaoEvento.EmitirCTe).FirstOrDefault();
                                            if (averbacaoSeguro != null)
                                            {
                                                //IMPLEMENTACAO DA AVERBACAO
                                                using (empresa_configuracaoRepositorio repEmpresa_Configuracao = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                                                {
                                                    // The company configuration is read by the
                                                    // endorsement row's group and company and supplies
                                                    // the access key sent to the web service.
                                                    empresa_configuracao parametroEmpresa = repEmpresa_Configuracao.Find(averbacaoSeguro.grupo, averbacaoSeguro.empresa);
                                                    Averbacao.Averbacao objAverbacao = new Averbacao.Averbacao();
                                                    // The service address is the configured root with
                                                    // the fixed path appended directly, with no
                                                    // separator added, so the root has to end with one.
                                                    // The service identifies the endorsement by group,
                                                    // company and sequence.
                                                    Averbacao.Averbacao.retornoaverbardocumento retornoaverbacao = objAverbacao.AverbarDocumento(ParametroSistema.EDIWS_RaizUrl + "DrateVio/EDIWS/Averbacao.asmx", parametroEmpresa.chaveacessowebservicedocumentoeletronico, averbacaoSeguro.grupo, averbacaoSeguro.empresa, averbacaoSeguro.sequencia);
                                                    // The service's result decides whether anything is
                                                    // logged, and supplies the log type, routine and
                                                    // message.
                                                    if(retornoaverbacao.gravarlog == true)
                                                    {
                                                        plog.GravarLog(retornoaverbacao.tipolog, retornoaverbacao.rotina, retornoaverbacao.mensagem, null, (int)enumTipoDocumento.CTe, retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero, null, null);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A generated document with no endorsement record is
                                                // not an error here: it is logged at Info level and
                                                // the row is done.
                                                string mensagemLogError = string.Format("Averbação de seguro não encontrada para o documento, Grupo: {0}, Empresa: {1}, Filial: {2}, Unidade: {3}, DiferenciadorNumero: {4}, Serie: {5}, Numero: {6}.",
                                                                                            retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero);
                                                // This entry uses the import settings' branch and
                                                // unit and leaves the document number fields empty,
                                                // identifying the row by its access key.
                                                plog.GravarLog(enuTipoLog.Info, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo", mensagemLogError, null, null, parametroGerar.grupo, parametroGerar.empresa, parametroGerar.filial, parametroGerar.unidade, null, null, null, null, null, xmlDoc.chaveacesso);
                                            }
                                        }
                                        #endregion //LOGICA DA AVERBACAO
                                    }
                                    else
                                    {
                                        // A generation failure reported by the function is logged
                                        // at Info level with the function's own message, and
                                        // nothing else is done for the row.
                                        string mensagemLogError = string.Format("Ocorreu um erro ao gerar o documento, ChaveAcesso: {0}, Erro: {1}.", xmlDoc.chaveacesso, retorno.mensagem);
                                        plog.GravarLog(enuTipoLog.Info, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo", mensagemLogError, null, null, parametroGerar.grupo, parametroGerar.empresa, parametroGerar.filial, parametroGerar.unidade, null, null, null, null, null, xmlDoc.chaveacesso);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // The exception is logged with the row's access key and the
                                // Windows event log settings, then the loop moves to the next row.
                                plog.GravarLog(enuTipoLog.Error, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo", null, null, null, null , null, null, null , null, null, null, null, null, xmlDoc.chaveacesso, null, ex, EventoWindowsLog, EventoWindowsFonte);
                            }                            
                        }

                        // The cancellation pass for the same import type takes CTe rows flagged
                        // for cancellation whose change date, not inclusion date, falls inside the
                        // same window.
                        foreach (xmldocumentoeletronico xmlDoc in bdxmldocumentoeletronicoRepositorio.Get(x => x.tipoinclusao == tipoInclusao
                                                                                                                   && x.tipodocumento == (int)enumTipoDocumento.CTe
                                                                                                                   && x.cancelardocumentoidee == (int)enumOpcaoSN.Sim
                                                                                                                   && x.dtalt >= dtInclusaoFiltro).ToList())
                        {
                            try
                            {
                                filial filial = null;
                                using (filialRepositorio bdfilialRepositorio = new filialRepositorio(pTransacao.getContext()))
                                {
                                    // As in the generation pass, a row whose emitter matches no
                                    // active branch is skipped without a log entry.
                                    filial = bdfilialRepositorio.Get(x => x.cnpj == xmlDoc.cnpjcpfcodigoemissor && x.ativoinativo == (int)enumOpcaoSN.Sim).FirstOrDefault();
                                    if (filial == null)
                                    {
                                        continue;
                                    }
                                }

                                using (conhecimentoRepositorio bdconhecimentoRepositorio = new conhecimentoRepositorio(pTransacao.getContext()))
                                {
                                    // The conhecimento is matched by branch and access key, and
                                    // its inclusion type must be the generic Importar_XML value
                                    // rather than the loop's current import type. If none matches,
                                    // the row is skipped silently.
                                    conhecimento conhecimento = bdconhecimentoRepositorio.Get(x => x.grupo == filial.grupo
                                                                && x.empresa == filial.empresa
                                                                && x.filial == filial.codigo
                                                                && x.chaveacessocte == xmlDoc.chaveacesso
                                                                && x.tipoinclusao == (int)enumTipoInclusao.Importar_XML).FirstOrDefault();
                                    if (conhecimento != null)
                                    {
                                        using (fnc_cancelar_documento_importadoxmlFuncao fncCancelarArqivoXmlFuncao = new fnc_cancelar_documento_importadoxmlFuncao(pTransacao.getContext()))
                                        {
                                            // Arguments are passed as text in the procedure's
                                            // order: document type, group, company, branch, unit,
                                            // a literal NULL, number differentiator, series,
                                            // number, another NULL, issuing user, reason, date and
                                            // protocol number. The reason has every single quote
                                            // removed before being wrapped in single quotes, so it
                                            // forms one quoted value. The cancellation date is
                                            // formatted as year-month-day hours:minutes:seconds on
                                            // a 24-hour clock and quoted the same way.
                                            fnc_cancelar_documento_importadoxml retorno = fncCancelarArqivoXmlFuncao.ExecuteProc("fnc_cancelar_documento_importadoxml", ((int)enumTipoDocumento.CTe).ToString()
                                                                                                            , conhecimento.grupo.ToString(), conhecimento.empresa.ToString(), conhecimento.filial.ToString(), conhecimento.unidade.ToString()
                                                                                                            , "NULL", conhecimento.diferenciadornumero.ToString(), conhecimento.serie.ToString(), conhecimento.numero.ToString()
                                                                                                            , "NULL", conhecimento.usuarioemissor.ToString(), "'" + xmlDoc.motivocancelamento.ToString().Replace("'", "") + "'"
                                                                                                            , "'" + Convert.ToDateTime(xmlDoc.dtcancelamento).ToString("yyyy-MM-dd HH:mm:ss") + "'", xmlDoc.numeroprotocolocancelamento.ToString()
                                                                ).FirstOrDefault();

                                            // Cancellation failures are logged at Error level with
                                            // the full document key, unlike generation failures,
                                            // which use Info.
                                            if (retorno.erro)
                                            {
                                                string mensagemLogError = string.Format("Ocorreu um erro ao cancelar o documento, ChaveAcesso: {0}, Erro: {1}.", xmlDoc.chaveacesso, retorno.mensagem);
                                                plog.GravarLog(enuTipoLog.Error, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo", mensagemLogError, null, (int)enumTipoDocumento.CTe, conhecimento.grupo, conhecimento.empresa, conhecimento.filial, conhecimento.unidade, conhecimento.diferenciadornumero, conhecimento.serie, conhecimento.numero, null, null, xmlDoc.chaveacesso);
                                            }
                                            else
                                            {
                                                string mensagemLogDebug = string.Format("Cancelado documento com sucesso, Grupo: {0}, Empresa: {1}, Filial: {2}, Unidade: {3}, DiferenciadorNumero: {4}, Serie: {5}, Numero: {6}."
                                                                                                 , conhecimento.grupo, conhecimento.empresa, conhecimento.filial, conhecimento.unidade
                                                                                                 , conhecimento.diferenciadornumero, conhecimento.serie, conhecimento.numero);
                                                plog.GravarLog(enuTipoLog.Debug, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo", mensagemLogDebug, null, (int)enumTipoDocumento.CTe, conhecimento.grupo, conhecimento.empresa, conhecimento.filial, conhecimento.unidade, conhecimento.diferenciadornumero, conhecimento.serie, conhecimento.numero, null, null, xmlDoc.chaveacesso);

                                                #region LOGICA DA AVERBACAO
                                                // Whether to endorse comes from the procedure's
                                                // result, which also supplies the endorsement's
                                                // group, company and sequence. No endorsement record
                                                // is looked up here, unlike the generation pass.
                                                if (retorno.averbar == true)
                                                {
                                                    using (empresa_configuracaoRepositorio repEmpresa_Configuracao = new empresa_configuracaoRepositorio(pTransacao.getContext()))
                                                    {
                                                        empresa_configuracao parametroEmpresa = repEmpresa_Configuracao.Find(conhecimento.grupo, conhecimento.empresa);
                                                        Averbacao.Averbacao objAverbacao = new Averbacao.Averbacao();
                                                        // The three endorsement values are read with Value,
                                                        // so if any is null an exception is raised here,
                                                        // which the per-row catch logs.
                                                        Averbacao.Averbacao.retornoaverbardocumento retornoaverbacao = objAverbacao.AverbarDocumento(ParametroSistema.EDIWS_RaizUrl + "DrateVio/EDIWS/Averbacao.asmx", parametroEmpresa.chaveacessowebservicedocumentoeletronico, retorno.grupoaverbacao.Value, retorno.empresaaverbacao.Value, retorno.sequenciaaverbacao.Value);
                                                        if(retornoaverbacao.gravarlog == true)
                                                        {
                                                            // This entry carries the conhecimento's branch and
                                                            // unit and the access key, with no document type or
                                                            // number.
                                                            plog.GravarLog(retornoaverbacao.tipolog, retornoaverbacao.rotina, retornoaverbacao.mensagem, null, null, conhecimento.grupo, conhecimento.empresa, conhecimento.filial, conhecimento.unidade, null, null, null, null, null, xmlDoc.chaveacesso);
                                                        }
                                                    }
                                                }
                                                #endregion //LOGICA DA AVERBACAO
                                            }
                                        }
                                    }                                    
                                }
                            }
                            catch (Exception ex)
                            {
                                // Logged in the same way as generation exceptions, so cancellation
                                // failures cannot be told apart from generation failures by
                                // routine name.
                                plog.GravarLog(enuTipoLog.Error, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo", null, null, null, null, null, null, null, null, null, null, null, null, xmlDoc.chaveacesso, null, ex, EventoWindowsLog, EventoWindowsFonte);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reaching this catch ends the run: an exception outside the per-row handlers,
                // such as from the window computation or a list query, skips every remaining pass
                // and import type.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".GerarDocumentoXmlDocumentoEletronicoNovo", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }            
        }

    }
}
