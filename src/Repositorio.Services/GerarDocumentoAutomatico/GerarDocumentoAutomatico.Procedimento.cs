/*
 * Runs one pass of the automatic document generation service. It loads or periodically reloads the
 * parameters, records the service's last run, prunes the thread list and releases wrongly blocked
 * pickups, then starts worker threads. Pending rows from the last DiaAnteriorGerarDocumento days
 * are grouped by grupo, empresa, filial and unidade. Each stage whose filter matches rows of a
 * group gets its own thread. IniciarThread keys every thread by process and control text in
 * ControleExecucaoThread, so a pair still listed is not started again. The other methods are
 * per-record steps that call database functions and log the outcome.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;

namespace Repositorio.Services.GerarDocumentoAutomatico
{
    public partial class GerarDocumentoAutomatico
    {
        /// <summary>
        /// Turno do serviço: carrega/recarrega os parâmetros, libera coletas bloqueadas indevidamente e inicia uma thread por etapa
        /// (e por grupo/empresa/filial/unidade) dos registros pendentes do monitor de faturamento, além das filas independentes.
        /// </summary>
        public void ExecutarProcedimento()
        {
            // An exception that escapes the pass is written only to the Windows event log and is
            // not rethrown.
            try
            {
                using (var pTransacao = new Transacao())
                {
                    var plog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                    // The transaction receives plog's GravaLog before any function uses its
                    // context in this pass.
                    pTransacao.SetProcedureLog(plog.GravaLog);

                    // Parameters are built once and then reloaded only after
                    // TempoPadraoParametrosRecarregar minutes; for example, if they were loaded at
                    // 10:00 with a value of 15, the first pass at or after 10:15 reloads them.
                    if (ParametroSistema == null)
                    {
                        ParametroSistema = new Maintenance.FensaBex(EventoWindowsLog, EventoWindowsFonte, pTransacao.getContext());
                        dtHoraCarregamentoParametro = DateTime.Now;
                    }
                    else if (DateTime.Now >= dtHoraCarregamentoParametro.AddMinutes(ParametroSistema.TempoPadraoParametrosRecarregar))
                    {
                        ParametroSistema.CarregarParametros(pTransacao.getContext());
                        dtHoraCarregamentoParametro = DateTime.Now;
                    }
                    // Ensures exactly one trailing slash on the EDIWS root used by later calls.
                    cUrlWebService = ParametroSistema.EDIWS_RaizUrl.EndsWith("/") ? ParametroSistema.EDIWS_RaizUrl : ParametroSistema.EDIWS_RaizUrl + "/";

                    new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(pTransacao.getContext()).Executar(ParametroSistema.CodigoServico);

                    RemoveThreadLista(plog);
                    VerificarDataBloqueioColetaIndevida(pTransacao, plog);

                    // Rows included earlier than this cutoff are ignored; with a value of 2 the
                    // pass reaches back exactly 48 hours, time of day included.
                    DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorGerarDocumento);
                    List<gerardocumentoautomatico> pendentes;
                    using (var gerardocautRepositorio = new gerardocumentoautomaticoRepositorio(pTransacao.getContext()))
                        pendentes = gerardocautRepositorio.Get(x => x.dtinc >= dtInclusaoFiltro).OrderBy(x => x.sequencia).ToList();

                    // Rows without grupo or empresa are left out because the stage threads receive
                    // grupo.Value and empresa.Value. filial and unidade may be null and take part
                    // in the grouping key as null.
                    foreach (var unidade in pendentes.Where(x => x.grupo != null && x.empresa != null).GroupBy(x => new { x.grupo, x.empresa, x.filial, x.unidade }))
                    {
                        var lista = unidade.ToList();
                        // etapa filters this group's rows and starts the stage thread only when at
                        // least one row matches. The control text joins the four keys with dots,
                        // and a null shows as empty; for example, 1.2 with no filial or unidade
                        // gives "1.2..".
                        Action<string, Action<int, int, int?, int?, List<gerardocumentoautomatico>>, Func<gerardocumentoautomatico, bool>> etapa = (processo, thread, filtro) =>
                        {
                            var registros = lista.Where(filtro).ToList();
                            if (registros.Count > 0)
                                IniciarThread(processo, $"{unidade.Key.grupo}.{unidade.Key.empresa}.{unidade.Key.filial}.{unidade.Key.unidade}",
                                    () => thread(unidade.Key.grupo.Value, unidade.Key.empresa.Value, unidade.Key.filial, unidade.Key.unidade, registros), plog);
                        };
                        // CONHECIMENTO takes CT-e, NFS-e or received-redespacho rows only when
                        // gerarprogramacaoembarquevazio is 3, 4 or 5. Several later filters
                        // exclude rows flagged for gerarconhecimento, gerarnotafiscalservico or
                        // gerarmanifesto whether or not CONHECIMENTO took them. MDFE and
                        // TRANSPORTE have no exclusion, so one row can reach several stages.
                        etapa("CONHECIMENTO", ThreadConhecimento, x => (x.gerarconhecimento == 1 || x.gerarnotafiscalservico == 1 || x.gerarredespachorecebido == 1) &&
                            new List<int>() { 3, 4, 5 }.Contains(x.gerarprogramacaoembarquevazio));
                        etapa("CARREGAMENTO", ThreadCarregamento, x => x.gerarmanifesto == 1 && x.gerarconhecimento != 1 && x.gerarnotafiscalservico != 1);
                        etapa("MDFE", ThreadMDFe, x => x.gerarmdfe == 1);
                        etapa("PEF", ThreadPEF, x => x.gerarpef == 1 && x.gerarmanifesto != 1);
                        etapa("AFRETAMENTO", ThreadAfretamento, x => x.gerarafretamento == 1 && x.gerarmanifesto != 1);
                        etapa("TRANSPORTE", ThreadTransporte, x => x.gerartransporte == 1);
                        etapa("REDESPACHO", ThreadRedespacho, x => x.gerarredespacho == 1 && x.gerarconhecimento != 1);
                        etapa("PROGRAMACAOEMBARQUE", ThreadProgramacaoEmbarque, x => x.gerarprogramacaoembarque == 1 && x.gerarconhecimento != 1 && x.gerarnotafiscalservico != 1);
                        etapa("GERENCIAMENTORISCO", ThreadGerenciamentoRisco, x => x.gerargerenciamentorisco == 1 && x.gerarmanifesto != 1);
                    }

                    // These queues use control "0", so each runs as a single thread for the whole
                    // service and not per unit.
                    if (ParametroSistema.HabilitarFilaProcessamentoFilaScripts)
                        IniciarThread("FILASCRIPTS", "0", ExecutarFilaScripts, plog);
                    if (ParametroSistema.HabilitarGerarColetaAutomatico)
                        IniciarThread("COLETAXMLRECEBIDO", "0", ExecutarColetaXMLRecebido, plog);
                    if (ParametroSistema.HabilitarDespesaOperacional)
                        IniciarThread("DESPESAOPERACIONAL", "0", ExecutarDespesaOperacional, plog);
                    if (ParametroSistema.HabilitarFilaNotaFiscalEntrada)
                        IniciarThread("NOTAFISCALENTRADAFILAEMISSAO", "0", ExecutarNotaFiscalEntradaFilaEmissao, plog);

                    // For each active empresa, keyed as grupo.codigo, FATURABAIXA and NFWMS start
                    // only when enabled, while NOTAFISCALENTRADA always starts.
                    using (var empresaRepositorio = new empresaRepositorio(pTransacao.getContext()))
                    {
                        foreach (var empresa in empresaRepositorio.Get(x => x.ativoinativo == 1).ToList())
                        {
                            string controle = $"{empresa.grupo}.{empresa.codigo}";
                            if (ParametroSistema.HabilitarFaturaBaixa)
                                IniciarThread("FATURABAIXA", controle, () => ThreadFaturaBaixa(empresa.grupo, empresa.codigo), plog);
                            if (ParametroSistema.HabilitarImportacaoWms)
                                IniciarThread("NFWMS", controle, () => ThreadNFWMS(empresa.grupo, empresa.codigo), plog);
                            IniciarThread("NOTAFISCALENTRADA", controle, () => ThreadNotaFiscalEntrada(empresa.grupo, empresa.codigo), plog);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>Inicia a thread do processo/controle quando ela ainda não está em execução e a registra em ControleExecucaoThread.</summary>
        private void IniciarThread(string pProcesso, string pControle, ThreadStart pMetodo, LogIncluir plog)
        {
            // Nothing starts when bNonStop is false. A process and control pair that is already
            // listed is skipped, so a stage still running is not duplicated by the next pass.
            if (!bNonStop || ControleExecucaoThread.Any(x => x.processo == pProcesso && x.controle == pControle))
                return;

            // The thread is started before it is added to the list; dtexecucao records when it
            // started.
            var controle = new ControleEmissao { processo = pProcesso, controle = pControle, dtexecucao = DateTime.Now, thrd = new Thread(pMetodo) };
            controle.thrd.Start();
            ControleExecucaoThread.Add(controle);
            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", controle.processo, controle.controle, null, null, null, null, null, null, null, null, "ADICIONADO");
        }

        /// <summary>Gera o CT-e/NFS-e da coleta do registro; retorna se algum documento foi gerado.</summary>
        private bool GerarCTeApartirColeta(gerardocumentoautomatico gerardocaut, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // With agrupador 1, diferenciadornumero, serie and numero are sent as 0. Otherwise
                // they are read with .Value, and a missing one throws into the catch.
                var retorno = new fnc_gerar_cte_apartir_coletaFuncao(pTransacao.getContext()).Executar(gerardocaut.grupo.Value, gerardocaut.empresa.Value, gerardocaut.filial.Value, gerardocaut.unidade.Value,
                    gerardocaut.agrupador != 1 ? gerardocaut.diferenciadornumero.Value : 0, gerardocaut.agrupador != 1 ? gerardocaut.serie.Value : 0, gerardocaut.agrupador != 1 ? gerardocaut.numero.Value : 0,
                    gerardocaut.usuariocodigoemissor, gerardocaut.sequencia);

                string mensagem = string.Format("Retorno método \"fnc_gerar_cte_apartir_coleta\" paramêtros({0},{1},{2},{3},{4},{5},{6},{7},{8}): ", gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade,
                    gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + retorno.mensagem;
                // An error reported by the function is logged as Warning in both logs with the
                // record's own keys. On success the general log gets the generated document's keys
                // from retorno, with type 10 when gerarnotafiscalservico is 1 and 6 otherwise.
                if (retorno.erro)
                {
                    plog.GravarLog(enuTipoLog.Warning, ToString() + ".GerarCTeApartirColeta", mensagem, retorno.exceptioncontext, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);
                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarConhecimento, ToString() + ".GerarCTeApartirColeta", mensagem, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                }
                else
                {
                    plog.GravarLog(enuTipoLog.Success, ToString() + ".GerarCTeApartirColeta", mensagem, null, gerardocaut.gerarnotafiscalservico == 1 ? 10 : 6, retorno.grupo, retorno.empresa, retorno.filial, retorno.unidade, retorno.diferenciadornumero, retorno.serie, retorno.numero, null, null, null, gerardocaut.sequencia);
                }
                // The result is geradoconhecimento even when erro is set.
                return retorno.geradoconhecimento;
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".GerarCTeApartirColeta", null, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, ex, EventoWindowsLog, EventoWindowsFonte);
                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarConhecimento, ToString() + ".GerarCTeApartirColeta", ex, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
                // Any exception is logged to both logs and counts as no document generated.
                return false;
            }
        }

        /// <summary>Gera o gerenciamento de risco do registro automático.</summary>
        private void GerarGerenciamentoRisco(gerardocumentoautomatico gerardocaut, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                var retorno = new fnc_gerardocumentoautomatico_processar_gerenciamentoriscoFuncao(pTransacao.getContext()).Executar(gerardocaut.usuariocodigoemissor, gerardocaut.sequencia);
                string mensagem = string.Format("Retorno método \"fnc_gerardocumentoautomatico_processar_gerenciamentorisco\" paramêtros({0},{1}): ", gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + retorno.mensagem;
                // The general log entry is written for every result, as Warning on error and Debug
                // otherwise; only errors also go to the automatic document log.
                plog.GravarLog(retorno.erro ? enuTipoLog.Warning : enuTipoLog.Debug, ToString() + ".GerarGerenciamentoRisco", mensagem, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia);
                if (retorno.erro)
                    plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarGerenciamentoRisco, ToString() + ".GerarGerenciamentoRisco", mensagem, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, ToString() + ".GerarGerenciamentoRisco", null, null, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null, null, gerardocaut.sequencia, ex, EventoWindowsLog, EventoWindowsFonte);
                plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GerarGerenciamentoRisco, ToString() + ".GerarGerenciamentoRisco", ex, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero);
            }
        }

        /// <summary>Importa o XML pendente de nota fiscal WMS com o usuário padrão de inclusão.</summary>
        private void ImportarXML_NotaFiscalWMS(fnc_xmlimportacaoautomaticawms_verificapendencia pPendencia, Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // Uses the configured default WMS inclusion user. The log entry has document type
                // 1 and the number returned by the function.
                var retorno = new fnc_xmlimportacaoautomaticawms_importarFuncao(pTransacao.getContext()).Executar(pPendencia.id, ParametroSistema.UsuarioPadraoInclusaoWms);
                string mensagem = string.Format("Retorno método \"fnc_xmlimportacaoautomaticawms_importar\" paramêtros({0},{1}): ", pPendencia.id, ParametroSistema.UsuarioPadraoInclusaoWms) + Environment.NewLine + retorno.mensagem;
                plog.GravarLog(retorno.erro ? enuTipoLog.Warning : enuTipoLog.Debug, ToString() + ".ImportarXML_NotaFiscalWMS", mensagem, null, 1, pPendencia.grupo, pPendencia.empresa, pPendencia.filial, pPendencia.unidade, null, null, retorno.numero, null, null, pPendencia.chaveacesso);
            }
            catch (Exception ex)
            {
                // Here the pending id fills the number slot of the log entry because there is no
                // import result.
                plog.GravarLog(enuTipoLog.Error, ToString() + ".ImportarXML_NotaFiscalWMS", null, null, 1, pPendencia.grupo, pPendencia.empresa, pPendencia.filial, pPendencia.unidade, null, null, pPendencia.id, null, null, pPendencia.chaveacesso, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }
    }
}
