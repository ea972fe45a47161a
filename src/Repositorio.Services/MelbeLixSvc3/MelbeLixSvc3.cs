/*
 * Runs one periodic service cycle and manages the background export workers it starts.
 * ExecutarProcedimento opens a transaction, loads or reloads the system parameters on a timer,
 * records the service's last execution, prunes tracked threads through RemoveThreadLista, and then
 * starts one thread per enabled task. A task is started only if ControleExecucaoThread holds no
 * entry with the same processo/controle pair. The thread list and the parameter object persist
 * between cycles. GerarArquivoLatromi builds a web-service URL from the configured URL plus
 * per-schedule parameters, using LatromiValoresParametros, and then either returns only the link
 * or downloads the file.
 */
namespace Repositorio.Services.MelbeLixSvc3
{
    using Repositorio.DAL.Contexto;
    using Repositorio.DAL.Funcoes;
    using Repositorio.DAL.Repositorios;
    using Repositorio.Entidades.Funcoes;
    using Repositorio.Entidades.Repositorios;
    using Repositorio.Services.Maintenance;
    using static Repositorio.Services.Maintenance.Enums;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Text;
    using Repositorio.Util;
    using System.Web;

    public partial class MelbeLixSvc3
    {
        /// <summary>
        /// Time of the last parameter load, compared against TempoPadraoParametrosRecarregar
        /// minutes to decide when the next reload is due.
        /// </summary>
        private DateTime dtHoraCarregamentoParametro;
        private int horaLimiteEmails;
        private int qtdEmailsEnviadosHora;
        /// <summary>
        /// Created on the first cycle and reused by later ones; its Processar* flags decide which
        /// worker threads each cycle may start.
        /// </summary>
        public Repositorio.Services.Maintenance.MelbeLixSvc3 ParametroSistema;

        /// <summary>
        /// One service cycle. Parameter loading and the last-execution update sit in an inner try,
        /// so a failure there is logged and the cycle still goes on to prune and start threads.
        /// </summary>
        public void ExecutarProcedimento()
        {
            try
            {
                // The transaction context is shared by the logger, the parameter load and the
                // last-execution function for the whole cycle.
                using (Transacao transacao = new Transacao())
                {
                    LogIncluir gravaLog = null;
                    try
                    {
                        gravaLog = new LogIncluir(enuCodigoServico.MelbeLixSvc3, EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                        // Sends the transaction's procedure log messages through the logger's
                        // GravaLog.
                        transacao.SetProcedureLog(new Action<string>(gravaLog.GravaLog));
                        // On the first cycle the parameters are built and the load time is
                        // stamped. Later cycles reload only when at least
                        // TempoPadraoParametrosRecarregar minutes have passed. For example, with
                        // 10 and a load at 08:00, a cycle at 08:09 keeps the values and one at
                        // 08:10 reloads them and restamps.
                        if (ParametroSistema == null)
                        {
                            ParametroSistema = new Repositorio.Services.Maintenance.MelbeLixSvc3(EventoWindowsLog, EventoWindowsFonte, transacao.getContext());
                            dtHoraCarregamentoParametro = DateTime.Now;
                        }
                        else
                        {
                            var cultureInfoPadrao = new CultureInfo("pt-BR");
                            if (DateTime.Now - dtHoraCarregamentoParametro >= new TimeSpan(0, ParametroSistema.TempoPadraoParametrosRecarregar, 0))
                            {
                                ParametroSistema.CarregarParametros(transacao.getContext());
                                dtHoraCarregamentoParametro = DateTime.Now;
                            }
                        }

                        // Marks this service, identified by CodigoServico, as having run now.
                        new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(transacao.getContext())
                            .Executar(ParametroSistema.CodigoServico, null);

                    }
                    catch (Exception exc)
                    {
                        gravaLog.GravarLog(enuTipoLog.Error, $"{ToString()}.ExecutarProcedimento_ErroCarregarParametros", exc, true,
                            EventoWindowsLog, EventoWindowsFonte);
                    }

                    // Pruning comes before the duplicate checks below, so a task whose previous
                    // thread has ended can be started again in this same cycle.
                    RemoveThreadLista(gravaLog);

                    // Each task block below follows the same pattern. If its flag is on and no
                    // tracked entry has its processo/controle pair, it creates the entry, starts
                    // the thread, adds the entry to the list and logs "ADICIONADO". The pair is
                    // the key, so a task already tracked is not started a second time.
                    if (ParametroSistema.ProcessarExportacaoArquivo)
                    {
                        if (ControleExecucaoThread.Where(x => x.processo == "EXPORTACAO" && x.controle == "EXPORTACAO").FirstOrDefault() == null)
                        {
                            var PControleExecucao = new ControleEmissao();
                            PControleExecucao.processo = "EXPORTACAO";
                            PControleExecucao.controle = "EXPORTACAO";
                            PControleExecucao.dtexecucao = DateTime.Now;
                            PControleExecucao.thrd = new Thread(() => ExecutarProcedimentoProcessarExportacao());
                            PControleExecucao.thrd.Start();
                            ControleExecucaoThread.Add(PControleExecucao);
                            gravaLog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", 
                                pMensagem: PControleExecucao.processo, pContexto: PControleExecucao.controle,
                                pCnpjCpfCodigoEmissor: "ADICIONADO");
                        }
                    }
                    // This task and the next two all use processo "EXPORTACAODOCUMENTO", so only
                    // the controle value keeps their entries apart; reusing a controle value would
                    // block one of them.
                    if (ParametroSistema.ProcessarExportacaoDocumento)
                    {
                        if (ControleExecucaoThread.Where(x => x.processo == "EXPORTACAODOCUMENTO" && x.controle == "AGENDAMENTOS").FirstOrDefault() == null)
                        {
                            var pEmissaoGeral = new ControleEmissao();
                            pEmissaoGeral.processo = "EXPORTACAODOCUMENTO";
                            pEmissaoGeral.controle = "AGENDAMENTOS";
                            pEmissaoGeral.dtexecucao = DateTime.Now;
                            pEmissaoGeral.thrd = new Thread(() => ExecutarProcedimentoProcessarExportacaoDocumento());
                            pEmissaoGeral.thrd.Start();
                            ControleExecucaoThread.Add(pEmissaoGeral);
                            gravaLog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread",
                                pMensagem: pEmissaoGeral.processo, pContexto: pEmissaoGeral.controle,
                                pCnpjCpfCodigoEmissor: "ADICIONADO");
                        }
                    }
                    if (ParametroSistema.ProcessarPreExportacaoArquivo)
                    {
                        if (ControleExecucaoThread.Where(x => x.processo == "EXPORTACAODOCUMENTO" && x.controle == "PREEXPORTACAOARQUIVO").FirstOrDefault() == null)
                        {
                            var pEmissaoGeral = new ControleEmissao();
                            pEmissaoGeral.processo = "EXPORTACAODOCUMENTO";
                            pEmissaoGeral.controle = "PREEXPORTACAOARQUIVO";
                            pEmissaoGeral.dtexecucao = DateTime.Now;
                            pEmissaoGeral.thrd = new Thread(() => ExecutarProcedimentoProcessarPreExportacaoArquivo());
                            pEmissaoGeral.thrd.Start();
                            ControleExecucaoThread.Add(pEmissaoGeral);
                            gravaLog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread",
                                pMensagem: pEmissaoGeral.processo, pContexto: pEmissaoGeral.controle,
                                pCnpjCpfCodigoEmissor: "ADICIONADO");
                        }
                    }
                    if (ParametroSistema.ProcessarGeracaoEmailOcorrencia)
                    {
                        if (ControleExecucaoThread.Where(x => x.processo == "EXPORTACAODOCUMENTO" && x.controle == "GERACAOEMAILOCORRENCIA").FirstOrDefault() == null)
                        {
                            var pEmissaoGeral = new ControleEmissao();
                            pEmissaoGeral.processo = "EXPORTACAODOCUMENTO";
                            pEmissaoGeral.controle = "GERACAOEMAILOCORRENCIA";
                            pEmissaoGeral.dtexecucao = DateTime.Now;
                            pEmissaoGeral.thrd = new Thread(() => ExecutarProcedimentoProcessarGeracaoEmailOcorrencia());
                            pEmissaoGeral.thrd.Start();
                            ControleExecucaoThread.Add(pEmissaoGeral);
                            gravaLog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread",
                                pMensagem: pEmissaoGeral.processo, pContexto: pEmissaoGeral.controle,
                                pCnpjCpfCodigoEmissor: "ADICIONADO");
                        }
                    }
                    // The old-file removal worker uses the same string for processo and controle.
                    if (ParametroSistema.ProcessarRemoverArquivosAntigos)
                    {
                        if (ControleExecucaoThread.Where(x => x.processo == "REMOVERARQUIVOANTIGOS" && x.controle == "REMOVERARQUIVOANTIGOS").FirstOrDefault() == null)
                        {
                            var pEmissaoGeral = new ControleEmissao();
                            pEmissaoGeral.processo = "REMOVERARQUIVOANTIGOS";
                            pEmissaoGeral.controle = "REMOVERARQUIVOANTIGOS";
                            pEmissaoGeral.dtexecucao = DateTime.Now;
                            pEmissaoGeral.thrd = new Thread(() => ExecutarProcedimentoRemoverArquivoAntigo());
                            pEmissaoGeral.thrd.Start();
                            ControleExecucaoThread.Add(pEmissaoGeral);
                            gravaLog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread",
                                pMensagem: pEmissaoGeral.processo, pContexto: pEmissaoGeral.controle,
                                pCnpjCpfCodigoEmissor: "ADICIONADO");
                        }
                    }
                }

            }
            catch (Exception exc)
            {
                // Exceptions outside the inner try, such as those raised while starting threads,
                // are written only to the Windows event log.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, _exception: exc);
            }
        }

        /// <summary>
        /// The loop runs over a ToList copy because entries are removed during the iteration, and
        /// removing from the enumerated list itself would throw. A dead thread is logged as
        /// "REMOVIDO" when a logger is given and is then dropped. A live thread is left running
        /// when bNonStop is true; otherwise it is stopped, joined and dropped.
        /// </summary>
        public void RemoveThreadLista(LogIncluir plog)
        {
            try
            {

                foreach (var itemExecucao in ControleExecucaoThread.ToList())
                {
                    if (!itemExecucao.thrd.IsAlive)
                    {
                        if (plog != null)
                        {
                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread",
                                pMensagem: itemExecucao.processo, pContexto: itemExecucao.controle,
                                pCnpjCpfCodigoEmissor: "REMOVIDO");
                        }
                        ControleExecucaoThread.Remove(itemExecucao);
                    }
                    else
                    {
                        // When bNonStop is false, a thread that is sleeping or waiting is aborted
                        // first. Join then blocks until the thread ends, which means a busy worker
                        // delays the caller until it finishes.
                        if (!bNonStop)
                        {
                            if (itemExecucao.thrd.ThreadState == System.Threading.ThreadState.WaitSleepJoin)
                            {
                                itemExecucao.thrd.Abort();
                            }
                            {
                                // Join is reached for every live thread in this branch, not only
                                // for aborted ones.
                                itemExecucao.thrd.Join();
                            }
                            ControleExecucaoThread.Remove(itemExecucao);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Errors are recorded only when a logger was passed; with a null plog they are
                // silently dropped.
                if (plog != null)
                {
                    plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThread", ex: exc, pGravarEvento: true,
                        pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                }
            }
        }

        /// <summary>
        /// Turns a configured amount into a TimeSpan. The Minuto type reads the amount as minutes
        /// and any other type reads it as seconds. For example, 5 with Minuto gives 00:05:00, and 5
        /// with another type gives 00:00:05. If an exception occurs, the result stays a zero
        /// TimeSpan after the event is written.
        /// </summary>
        private TimeSpan BuscaTempoPadrao(int pTempoMinuto, int pTipoIntervalo)
        {
            TimeSpan ret = new TimeSpan();
            try
            {
                if (pTipoIntervalo == (int)enuExportacaoAutomatica.Minuto)
                {
                    ret = new TimeSpan(0, pTempoMinuto, 0);
                }
                else
                {
                    ret = new TimeSpan(0, 0, pTempoMinuto);
                }
            }
            catch (Exception exc)
            {
                // Missing parts become empty strings so the formatted message always has all three
                // sections.
                string innerMessage = (exc.Message == null ? "" : exc.Message);
                string innerException = (exc.InnerException == null ? "" : exc.InnerException.ToString());
                string stackTrace = (exc.StackTrace == null ? "" : exc.StackTrace);

                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte
                    , string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}",
                    innerMessage, innerException, stackTrace));
            }
            return ret;
        }



        /// <summary>
        /// Raises and catches its own exception, so every call logs an error and returns erro =
        /// true with the "Processo Abortado!" text, inner exception and stack trace. The
        /// transaction and the schedule record are not read.
        /// </summary>
        private retGerarArquivo GerarArquivoCaquedi(Transacao pTransacao, LogIncluir plog, fnc_exportacaodocumento_retornar_horarioexecucao pRegistro)
        {
            var ret = new retGerarArquivo();
            try
            {
                throw new Exception($"Processo Abortado! Tipo de Exportação não homologado.");
            }
            catch (Exception exc)
            {
                plog.GravarLog(enuTipoLog.Error,$"{ToString()}.GerarArquivoCaquedi", 
                    ex: exc, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);

                string innerMessage = (exc.Message == null ? "" : exc.Message);
                string innerException = (exc.InnerException == null ? "" : exc.InnerException.ToString());
                string stackTrace = (exc.StackTrace == null ? "" : exc.StackTrace);

                ret.erro = true;
                ret.mensagem = string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}",
                   innerMessage, innerException, stackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Builds the export for one schedule. It computes each parameter's value, rebuilds the
        /// base URL keeping only some of its query keys, appends the computed parameters and
        /// exportNow, and then returns either the link alone or the downloaded content. Failures do
        /// not propagate; they come back as erro = true with a message.
        /// </summary>
        private retGerarArquivo GerarArquivoLatromi(Transacao pTransacao, LogIncluir plog, fnc_exportacaodocumento_retornar_horarioexecucao pRegistro)
        {

            var ret = new retGerarArquivo();
            var stbParametros = new StringBuilder();
            var stbURL = new StringBuilder();
            try
            {


                // The file name is derived from the schedule's configured name and its execution
                // time.
                string strNomeArquivo = trataNomeArquivo(pRegistro, pRegistro.nomearquivo, pRegistro.datahoraexecucao);

                List<exportacaodocumento_horario_parametro> lstParametroHorario = null;
                using (var cntParametroHorario = new exportacaodocumento_horario_parametroRepositorio(pTransacao.getContext()))
                {
                    lstParametroHorario = cntParametroHorario
                    .Get(x => x.idexportacaodocumentohorario == pRegistro.idexportacaodocumentohorario).ToList();
                }
                exportacaoarquivo_parametro arqPar;
                // lstParametros stays null when the schedule has no parameters; the list is
                // created only when the first parameter is met.
                ret.lstParametros = null;
                foreach (var registroParametro in lstParametroHorario)
                {
                    if (ret.lstParametros == null)
                    {
                        ret.lstParametros = new List<exportacaodocumento_destino_horario_status_parametro>();
                    }

                    var eParametroRetorno = new exportacaodocumento_destino_horario_status_parametro();
                    // Nullable sequence fields fall back to 0, while grupo, empresa, filial and
                    // unidade are read with .Value and so must be set.
                    arqPar = atribuiValor(pRegistro.grupo.Value,
                                            pRegistro.empresa.Value,
                                            pRegistro.filial.Value,
                                            pRegistro.unidade.Value,
                                            pRegistro.sequenciacliente.HasValue ? pRegistro.sequenciacliente.Value : 0,
                                            pRegistro.sequenciaarquivo.HasValue ? (int)pRegistro.sequenciaarquivo.Value : 0,
                                            pRegistro.sequenciainicialcliente,
                                            pRegistro.cnpjcpfcodigo,
                                            registroParametro.nomeparametro,
                                            registroParametro.valorparametro,
                                            strNomeArquivo,
                                            registroParametro.tipoparametro,
                                            registroParametro.tipodata,
                                            registroParametro.quantidadedias,
                                            registroParametro.mascaradata,
                                            null,
                                            pRegistro.datahoraexecucao,
                                            1);
                    eParametroRetorno.nome = arqPar.nome;
                    eParametroRetorno.valor = arqPar.valor;
                    // Writing the computed value back into the loaded parameter matters because
                    // LatromiValoresParametros later reads lstParametroHorario. This assignment is
                    // what puts computed values, rather than stored ones, into the query string.
                    registroParametro.valorparametro = arqPar.valor;
                    ret.lstParametros.Add(eParametroRetorno);
                }


                var uriBuilder = new UriBuilder(pRegistro.url);
                // ParseQueryString skips a leading '?' and decodes the values, which is why they
                // are re-encoded when appended.
                var query = HttpUtility.ParseQueryString(uriBuilder.Query);



                // Recriando a url sem as query string 
                UriBuilder urlWS = new UriBuilder(uriBuilder.Scheme, uriBuilder.Host, uriBuilder.Port, uriBuilder.Path);
                stbURL.Append(urlWS);
                stbURL.Append("?");

                // Keys that are null, coming from items without '=', and keys starting with "_"
                // are excluded. cntQuery places "&" only between kept keys. For example,
                // "?a=1&_b=2&c=3" keeps a and c with cntQuery = 2: after a, "&" is written and the
                // count drops to 1, and after c nothing is added, giving "a=1&c=3".
                int cntQuery = query.AllKeys.Where(x => x != null).Where(x => !x.StartsWith("_")).Count();
                foreach (string key in query.AllKeys.Where(x => x != null).Where(x => !x.StartsWith("_")).ToList())
                {
                    stbURL.Append(key);
                    stbURL.Append("=");
                    stbURL.Append(HttpUtility.UrlEncode(query[key]));

                    if (cntQuery > 1)
                    {
                        stbURL.Append("&");
                        cntQuery--;
                    }
                }
                // Each computed parameter arrives already prefixed with "&", so no separator is
                // added before it here.
                stbURL.Append(LatromiValoresParametros(lstParametroHorario));
                stbURL.Append("&");
                stbURL.Append($"exportNow=");
                // The generated file type is sent upper-cased as the exportNow value.
                stbURL.Append(pRegistro.urltipoarquivogerado.ToUpper());

                // The link is stored in both branches below, so callers always get the URL that
                // was built.
                ret.linkarquivo = stbURL.ToString();

                // When the e-mail mode is a download link and the export type is WEB_SERVICE_GET,
                // nothing is fetched. Only the name without extension is returned, with null
                // content and extension and a size of 0.
                if (pRegistro.emailmodoenvioanexo == (int)enuEmailModoEnvioAnexo.LINK_DOWNLOAD && pRegistro.tipoexportacao == (int)enuTipoExportacao.WEB_SERVICE_GET)
                {
                    ret.nomearquivo = Path.GetFileNameWithoutExtension(strNomeArquivo);
                    ret.conteudoarquivo = null;
                    ret.extensao = null;
                    ret.tamanho = 0;
                }
                else
                {
                    // The configured value is multiplied by 1000 before being passed as the
                    // request timeout.
                    FileWebPage resWS = WebPage.get(stbURL.ToString(), ParametroSistema.TimeOutAvaWebRPTConsultaLatromi * 1000);

                    ret.nomearquivo = Path.GetFileNameWithoutExtension(strNomeArquivo);
                    ret.conteudoarquivo = resWS.conteudoArquivo.ToArray();
                    // The extension comes from the server's file name with dots removed, for
                    // example "rel.pdf" gives "pdf", while the name comes from the configured one.
                    ret.extensao = Path.GetExtension(resWS.nomeArquivo).Replace(".", string.Empty);
                    ret.tamanho = ret.conteudoarquivo.Length;
                }

                ret.erro = false;
                ret.mensagem = "Sucesso!";
            }
            catch (System.Net.WebException exc)
            {
                plog.GravarLog(enuTipoLog.Error, $"{ToString()}.GerarArquivoLatromi", 
                    ex: exc, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);

                // stbURL is created before the try, so each message carries whatever part of the
                // URL had been built when the failure happened.
                if (exc.Status == System.Net.WebExceptionStatus.ConnectFailure)
                {
                    ret.erro = true;
                    ret.mensagem = "Não foi possivel se conectar no Web Service " + (stbURL != null ? stbURL.ToString() : null);
                }
                else if (exc.Status == System.Net.WebExceptionStatus.TrustFailure)
                {
                    ret.erro = true;

                    ret.mensagem = "URL configurada está incorreta ou não foi habilitado o envio via usuário anônimo para a consulta " +
                        (stbURL != null ? stbURL.ToString() : null);
                }
                else
                {
                    ret.erro = true;
                    ret.mensagem = "Erro ao acessar a URL " + (stbURL != null ? stbURL.ToString() : null);
                }

            }
            catch (Exception exc)
            {
                plog.GravarLog(enuTipoLog.Error, $"{ToString()}.GerarArquivoLatromi", 
                    ex: exc, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);

                // Same message layout as in BuscaTempoPadrao, returned to the caller instead of
                // only being logged.
                string innerMessage = (exc.Message == null ? "" : exc.Message);
                string innerException = (exc.InnerException == null ? "" : exc.InnerException.ToString());
                string stackTrace = (exc.StackTrace == null ? "" : exc.StackTrace);

                ret.erro = true;
                ret.mensagem = string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}",
                    innerMessage, innerException, stackTrace);
            }
            return ret;
        }

        /// <summary>
        /// Turns each parameter into "&amp;name=value", URL-encoding only the value and not the
        /// name. For example, a parameter de with value 01/02 gives "&amp;de=01%2f02". A null or
        /// empty list gives an empty string.
        /// </summary>
        public string LatromiValoresParametros(List<exportacaodocumento_horario_parametro> pLstParametros)
        {
            var stbRetorno = new StringBuilder();
            if (pLstParametros !=null)
            {
                foreach(var Parametro in pLstParametros)
                {
                    stbRetorno.Append("&");
                    stbRetorno.Append(Parametro.nomeparametro);
                    stbRetorno.Append("=");
                    stbRetorno.Append(HttpUtility.UrlEncode(Parametro.valorparametro));
                }
            }
            
            return stbRetorno.ToString();
        }
    }
}
