/*
 * Generates a manifesto from an automatic-generation record by calling the database function
 * fnc_gerar_manifesto_apartir_coleta through a function wrapper that runs on the caller's
 * transaction context, then reads the first row it returns. That row drives the rest of the
 * method. An error flag writes two log records keyed by the source document; otherwise each
 * non-empty warning or error text is logged against the manifesto key the function returned. When
 * the row asks for a toll value, the manifesto and its afretamento are loaded, the PEF web service
 * is queried, and the value is saved to the afretamento. Exceptions are logged to both logs and
 * never rethrown, so callers learn the outcome only from the logs and the database.
 */
using System;
using System.Linq;
using Repositorio.Services.Maintenance;
using Repositorio.Util;
using Repositorio.DAL.Contexto;
using Repositorio.Entidades.Repositorios;
using Repositorio.DAL.Repositorios;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.DAL.Funcoes;
using Repositorio.Entidades.Funcoes;
namespace Repositorio.Services.GerarDocumentoAutomatico
{
    public partial class GerarDocumentoAutomatico
    {
        /// <summary>
        /// Returns nothing, so success or failure shows only in the logs and in the rows written on
        /// the shared context. The code uses gerardocaut, pTransacao and plog without null checks,
        /// so all three must be set by the caller.
        /// </summary>
        private void GerarManifestoApartirColeta(gerardocumentoautomatico gerardocaut, Transacao pTransacao, LogIncluir plog)
        {
            // Holds the first row returned by the database function; every later branch reads its
            // flags, message texts and manifesto key fields.
            fnc_gerar_manifesto_apartir_coleta retorno;
            string mensagem;

            // The outer catch handles anything not caught by the inner toll block, including a
            // failed function call. It writes the exception to both logs and returns normally, so
            // the caller's transaction is neither committed nor rolled back here.
            try
            {
                // The wrapper is built on pTransacao's context, so the function runs inside the
                // caller's transaction, and the using block disposes the wrapper when the block
                // ends.
                using (fnc_gerar_manifesto_apartir_coletaFuncao funcao = new fnc_gerar_manifesto_apartir_coletaFuncao(pTransacao.getContext()))
                {
                    // Arguments are positional and must match the function's parameter order:
                    // grupo, empresa, filial, unidade, diferenciadornumero, serie, numero, then
                    // filial and unidade again, the issuing user and sequencia. With agrupador
                    // equal to 1, positions five to seven are sent as "0", "0", "0"; with
                    // agrupador 2 and serie 1, serie goes as "1". If no row comes back,
                    // FirstOrDefault yields the type's default, and reading retorno.erro then
                    // fails into the outer catch.
                    retorno = funcao.ExecuteProc("fnc_gerar_manifesto_apartir_coleta",
                                                                                                   new string[11] { gerardocaut.grupo.ToString(), 
                                                                                                        gerardocaut.empresa.ToString(), 
                                                                                                        gerardocaut.filial.ToString(),
                                                                                                        gerardocaut.unidade.ToString(),
                                                                                                        gerardocaut.agrupador != 1 ? gerardocaut.diferenciadornumero.ToString() : "0",
                                                                                                        gerardocaut.agrupador != 1 ? gerardocaut.serie.ToString() : "0",
                                                                                                        gerardocaut.agrupador != 1 ? gerardocaut.numero.ToString() : "0",                                                                                                      
                                                                                                        gerardocaut.filial.ToString(),
                                                                                                        gerardocaut.unidade.ToString(),
                                                                                                        gerardocaut.usuariocodigoemissor.ToString(),
                                                                                                        gerardocaut.sequencia.ToString()
                                                                                })
                                                              .FirstOrDefault();

                    // When the function reports an error, no manifesto key from retorno is used.
                    // Both log records carry the source document's own type and key from
                    // gerardocaut instead.
                    if (retorno.erro)
                    {
                        // The message lists the eleven values in argument order but always prints
                        // gerardocaut's diferenciadornumero, serie and numero, even when "0" was
                        // sent for them because agrupador is 1.
                        mensagem = string.Format("Retorno método \"fnc_gerar_manifesto_apartir_coleta\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}): ", gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, gerardocaut.filial, gerardocaut.unidade, gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + retorno.mensagem;

                        // Passes the function's exceptioncontext with the message. The three nulls
                        // fill the slots before sequencia, which ties the record to this
                        // generation run.
                        plog.GravarLog(enuTipoLog.Informacao, this.ToString() + ".GerarManifestoApartirColeta", mensagem, retorno.exceptioncontext, 
                                                       gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);

                        // Writes the same message to the automatic-document log with Error status,
                        // tagged with the GerarManifesto routine and the service code from
                        // ParametroSistema.
                        plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarManifesto, this.ToString() + ".GerarManifestoApartirColeta", mensagem, gerardocaut.usuariocodigoemissor,
                                                       gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                    }
                    else
                    {
                        // On success the four message checks below run independently in a fixed
                        // order: warning, error, afretamento warning, afretamento error. Any
                        // combination of them can be logged for one run.
                        if (!string.IsNullOrEmpty(retorno.mensagemadvertencia))
                        {
                            mensagem = string.Format("Retorno mensagem de advertência manifesto método \"fnc_gerar_manifesto_apartir_coleta\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}): ", gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, gerardocaut.filial, gerardocaut.unidade, gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + retorno.mensagemadvertencia;

                            // From here on, records use document type Manifesto and the key
                            // returned in retorno, so they point at the generated manifesto rather
                            // than the source document.
                            plog.GravarLog(enuTipoLog.Informacao, this.ToString() + ".GerarManifestoApartirColeta", mensagem, null, (int)enuTipoDocumento.Manifesto,
                                                           retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero, null, null, null, gerardocaut.sequencia);

                            // Warnings get Atencao status in the automatic-document log, while the
                            // error texts below get Error.
                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Atencao, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarManifesto, this.ToString() + ".GerarManifestoApartirColeta", mensagem, gerardocaut.usuariocodigoemissor,
                                                           (int)enuTipoDocumento.Manifesto, retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero);
                        }

                        // A non-empty mensagemerro is only logged. It does not stop the later
                        // checks or the toll lookup, which still depends only on
                        // buscarpedagioadministradora.
                        if (!string.IsNullOrEmpty(retorno.mensagemerro))
                        {
                            mensagem = string.Format("Retorno mensagem de erro manifesto método \"fnc_gerar_manifesto_apartir_coleta\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}): ", gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, gerardocaut.filial, gerardocaut.unidade, gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + retorno.mensagemerro;

                            plog.GravarLog(enuTipoLog.Informacao, this.ToString() + ".GerarManifestoApartirColeta", mensagem, null, (int)enuTipoDocumento.Manifesto,
                                                           retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero, null, null, null, gerardocaut.sequencia);

                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarManifesto, this.ToString() + ".GerarManifestoApartirColeta", mensagem, gerardocaut.usuariocodigoemissor,
                                                           (int)enuTipoDocumento.Manifesto, retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero);
                        }

                        // Same pattern as the manifesto warning, but for the afretamento warning
                        // text the function returned.
                        if (!string.IsNullOrEmpty(retorno.mensagemadvertenciaafretamento))
                        {
                            mensagem = string.Format("Retorno mensagem de advertência afretamento método \"fnc_gerar_manifesto_apartir_coleta\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}): ", gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, gerardocaut.filial, gerardocaut.unidade, gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + retorno.mensagemadvertenciaafretamento;

                            plog.GravarLog(enuTipoLog.Informacao, this.ToString() + ".GerarManifestoApartirColeta", mensagem, null, (int)enuTipoDocumento.Manifesto,
                                                           retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero, null, null, null, gerardocaut.sequencia);

                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Atencao, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarManifesto, this.ToString() + ".GerarManifestoApartirColeta", mensagem, gerardocaut.usuariocodigoemissor,
                                                           (int)enuTipoDocumento.Manifesto, retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero);
                        }

                        // Afretamento error text, logged with Error status in the
                        // automatic-document log like the manifesto error.
                        if (!string.IsNullOrEmpty(retorno.mensagemerroafretamento))
                        {
                            mensagem = string.Format("Retorno mensagem de erro afretamento método \"fnc_gerar_manifesto_apartir_coleta\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}): ", gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, gerardocaut.filial, gerardocaut.unidade, gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + retorno.mensagemerroafretamento;

                            plog.GravarLog(enuTipoLog.Informacao, this.ToString() + ".GerarManifestoApartirColeta", mensagem, null, (int)enuTipoDocumento.Manifesto,
                                                           retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero, null, null, null, gerardocaut.sequencia);

                            plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarManifesto, this.ToString() + ".GerarManifestoApartirColeta", mensagem, gerardocaut.usuariocodigoemissor,
                                                           (int)enuTipoDocumento.Manifesto, retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero);
                        }

                        // The toll lookup runs only when the function sets this flag. It has its
                        // own try, so a failure here is logged while the generated manifesto and
                        // earlier log records stay in place.
                        if (retorno.buscarpedagioadministradora)
                        {
                            try
                            {
                                // The repository is built on the same transaction context, so it
                                // can see the manifesto the function just wrote.
                                using (manifestoRepositorio manifestoRepositorio = new manifestoRepositorio(pTransacao.getContext()))
                                {
                                    // Looks up the manifesto by the seven-part key from retorno:
                                    // grupo, empresa, filial, unidade, diferenciadornumero, serie
                                    // and numero.
                                    manifesto manifesto = manifestoRepositorio.Find(retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero);

                                    // A missing manifesto goes to the else branch below, which
                                    // logs and skips the web-service call.
                                    if (manifesto != null)
                                    {
                                        using (afretamentoRepositorio afretamentoRepositorio = new afretamentoRepositorio(pTransacao.getContext()))
                                        {
                                            // The afretamento key combines the manifesto's grupo
                                            // and empresa with its four afretamento-specific
                                            // fields. This six-part key has no serie.
                                            afretamento afret = afretamentoRepositorio.Find(manifesto.grupo, manifesto.empresa, manifesto.filialafretamento, manifesto.unidadeafretamento, manifesto.diferenciadornumeroafretamento, manifesto.numeroafretamento);

                                            if (afret != null)
                                            {
                                                // The web-service proxy is disposed when the using
                                                // block ends, including when the call throws.
                                                using (WS.PEF.PEF wsPEF = new WS.PEF.PEF())
                                                {
                                                    // The relative service path is joined to
                                                    // cUrlWebService by plain concatenation with no
                                                    // separator, so the base value must end with a
                                                    // slash.
                                                    wsPEF.Url = cUrlWebService + "DrateVio/EDIWS/PEF.asmx";

                                                    // trajeto and codigoadministradorapef are read with
                                                    // .Value. If either is null this throws
                                                    // InvalidOperationException, which the inner catch
                                                    // logs. The vehicle category comes from the
                                                    // function's result, not from the manifesto.
                                                    WS.PEF.RetornoWSRoterizacao retWSBuscarValePedagio = wsPEF.BuscarValorValePedagio(manifesto.grupo, manifesto.empresa, manifesto.filial, manifesto.unidade, retorno.categoriaveiculoadministradora, manifesto.trajeto.Value, (int)enuTipoTransacaoPEF.ValePedagio, "2", manifesto.codigoadministradorapef.Value);
                                                    // Only the administrator code "0" counts as success.
                                                    // Any other code, including an empty one, goes to
                                                    // the logging branch and leaves the stored toll
                                                    // value unchanged.
                                                    if (retWSBuscarValePedagio.CodigoMensagemAdministradora == "0")
                                                    {
                                                        // If PedagioValor cannot be converted to decimal,
                                                        // Convert.ToDecimal throws, the inner catch logs it,
                                                        // and nothing is saved.
                                                        afret.valorvalepedagio = Convert.ToDecimal(retWSBuscarValePedagio.PedagioValor);
                                                        // The column list limits the update to
                                                        // valorvalepedagio, so no other afretamento fields
                                                        // are written by this call. SaveAll then persists it
                                                        // on the shared context.
                                                        afretamentoRepositorio.Atualizar(afret, new string[] { "valorvalepedagio" });
                                                        afretamentoRepositorio.SaveAll();
                                                    }
                                                    else
                                                    {
                                                        // The message includes the generation sequence, the
                                                        // administrator's return code and its complete text,
                                                        // so a failed lookup can be traced to its run.
                                                        string mensagemBuscaValor = string.Format("Ocorreu um erro ao buscar o valor do vale pedágio, sequencia geração automatica: {0}, código administradora: {1}, mensagem: {2}.", gerardocaut.sequencia, retWSBuscarValePedagio.CodigoMensagemAdministradora, retWSBuscarValePedagio.MensagemCompleta);

                                                        // Recorded as Debug in the general log but with
                                                        // Error status in the automatic-document log,
                                                        // against the manifesto's own key.
                                                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".GerarManifestoApartirColeta", mensagemBuscaValor, null, (int)enuTipoDocumento.Manifesto,
                                                                       manifesto.grupo, manifesto.empresa, manifesto.filial, manifesto.unidade, manifesto.diferenciadornumero, manifesto.serie, manifesto.numero, null, null, null, gerardocaut.sequencia);

                                                        plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarManifesto, this.ToString() + ".GerarManifestoApartirColeta", mensagemBuscaValor, gerardocaut.usuariocodigoemissor,
                                                                       (int)enuTipoDocumento.Manifesto, manifesto.grupo, manifesto.empresa, manifesto.filial, manifesto.unidade, manifesto.diferenciadornumero, manifesto.serie, manifesto.numero);
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // Reached when the manifesto exists but has no
                                                // matching afretamento, so there is nowhere to store
                                                // a toll value.
                                                string aviso = "Não foi possível encontrar o afretamento do manifesto ao buscar o valor do vale pedágio.";

                                                plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".GerarManifestoApartirColeta", aviso, null, (int)enuTipoDocumento.Manifesto,
                                                               manifesto.grupo, manifesto.empresa, manifesto.filial, manifesto.unidade, manifesto.diferenciadornumero, manifesto.serie, manifesto.numero, null, null, null, gerardocaut.sequencia);

                                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarManifesto, this.ToString() + ".GerarManifestoApartirColeta", aviso, gerardocaut.usuariocodigoemissor,
                                                               (int)enuTipoDocumento.Manifesto, manifesto.grupo, manifesto.empresa, manifesto.filial, manifesto.unidade, manifesto.diferenciadornumero, manifesto.serie, manifesto.numero);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Without a manifesto there is no key from it, so these
                                        // records fall back to the source document's type and key
                                        // from gerardocaut.
                                        string mensagemBuscaValorErro = string.Format("Não foi possível encontrar o manifesto ao buscar o valor do vale pedágio. sequencia geração automatico: {0}.", gerardocaut.sequencia);

                                        plog.GravarLog(enuTipoLog.Informacao, this.ToString() + ".GerarManifestoApartirColeta", mensagemBuscaValorErro, null, gerardocaut.tipodocumento,
                                                       gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);

                                        plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarManifesto, this.ToString() + ".GerarManifestoApartirColeta", mensagemBuscaValorErro, gerardocaut.usuariocodigoemissor,
                                                       gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                // Catches failures from the lookups, the .Value reads, the web
                                // call, the conversion and the save. The exception goes to the
                                // general log together with EventoWindowsLog and
                                // EventoWindowsFonte, and processing ends normally.
                                plog.GravarLog(enuTipoLog.Erro, this.ToString() + ".GerarManifestoApartirColeta", null, null,
                                               gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, null, ex, EventoWindowsLog,
                                               EventoWindowsFonte);

                                // Records the same exception with Error status under the
                                // GerarManifesto routine, keyed by the source document.
                                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarManifesto, this.ToString() + ".GerarManifestoApartirColeta", ex, gerardocaut.usuariocodigoemissor,
                                                       gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                            }
                      }
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the toll block, such as the function call itself or a
                // null result row. The exception is logged along with the generation sequence and
                // EventoWindowsLog and EventoWindowsFonte.
                plog.GravarLog(enuTipoLog.Erro, this.ToString() + ".GerarManifestoApartirColeta", null, null,
                               gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, ex, EventoWindowsLog,
                               EventoWindowsFonte);

                // Mirrors the record above in the automatic-document log with Error status. Like
                // the inner catch, it swallows the exception.
                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarManifesto, this.ToString() + ".GerarManifestoApartirColeta", ex, gerardocaut.usuariocodigoemissor,
                                               gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
            }
        }  
    }
}
