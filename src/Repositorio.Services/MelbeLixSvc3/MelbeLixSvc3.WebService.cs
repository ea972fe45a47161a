/*
 * Sends pending export files to configured web services, and runs the loop that works through the
 * occurrence e-mail queue. ProcessarExportacaoWebService calls ProcessarEnviarWebService for each
 * registro, writes the outcome back to the exportacaoarquivo row, logs failures and passes parent
 * registros on to ProcessarExportacaoRegistrosFilhos. ProcessarEnviarWebService builds one
 * RestCliente per pending file from the registro's URL, method, content type, authentication,
 * parameters and optional certificate, then posts the content. It stores any non-empty reply as a
 * Retorno binary that a database function then processes.
 * ExecutarProcedimentoProcessarGeracaoEmailOcorrencia keeps one transaction and log for its whole
 * loop and calls ProcessarGeracaoEmailOcorrencia on each pass.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace Repositorio.Services.MelbeLixSvc3
{
    public partial class MelbeLixSvc3
    {
        #region ProcessarExportacaoWebService
        private void ProcessarExportacaoWebService(Transacao pTransacao, LogIncluir plog, List<fnc_exportacaoarquivo_buscaregistro_tipoenvio> pLstRegistro)
        {
            try
            {
                foreach (fnc_exportacaoarquivo_buscaregistro_tipoenvio registro in pLstRegistro)
                {
                    // The send happens first, so the status written below describes this attempt.
                    var vRetProcessar = ProcessarEnviarWebService(pTransacao, plog, registro);

                    using (exportacaoarquivoRepositorio vRepEXR = new exportacaoarquivoRepositorio(pTransacao.getContext()))
                    {
                        // The status is written to the exportacaoarquivo entity found by id. If
                        // that row is missing, only an error is logged, but the failure log and
                        // the child processing below still run.
                        var wRegistro = vRepEXR.Find(registro.id);
                        if (wRegistro == null)
                        {
                            string strMens = string.Format("Processo Abortado! Registro exportação arquivo de código {0} não encontrado.", registro.id);
                            plog.GravarLog(Enums.enuTipoLog.Error, this.ToString() + ".ProcessarExportacaoWebService.Registro", strMens);
                        }
                        else
                        {
                            // A failed send sets ErroEnvio and clears dtenvio. A successful send
                            // sets Concluido and stamps dtenvio with the current time.
                            if (vRetProcessar.erro)
                            {
                                wRegistro.situacao = (int)Enums.ExportacaoArquivoSituacao.ErroEnvio;
                                wRegistro.dtenvio = null;
                            }
                            else
                            {
                                wRegistro.situacao = (int)Enums.ExportacaoArquivoSituacao.Concluido;
                                wRegistro.dtenvio = DateTime.Now;
                            }
                            wRegistro.dtalt = DateTime.Now;
                            // Every attempt increments the counter, whether it succeeded or not.
                            // For example, a row at 2 becomes 3 after this pass.
                            wRegistro.numerotentativaenvio = wRegistro.numerotentativaenvio + 1;
                            // Only these four columns are named for the update, and SaveAll
                            // persists them for this registro before the next one.
                            vRepEXR.Atualizar(wRegistro, new string[] { "situacao", "dtenvio", "dtalt", "numerotentativaenvio" });

                            vRepEXR.SaveAll();
                        }

                    }

                    // The error text returned by the send, including exception details from its
                    // catch, is added to the export log for this registro.
                    if (vRetProcessar.erro)
                        ExportacaoArquivoIncluirLog(pTransacao, plog, registro.id, vRetProcessar.mensagem);

                    // Child registros are handled after the parent, whether the parent's send
                    // succeeded or failed.
                    if (registro.registropai == (int)Enums.ExportacaoArquivoRegistroPai.Sim)
                        ProcessarExportacaoRegistrosFilhos(registro.id, pTransacao, plog);
                }
            }
            catch (Exception ex)
            {
                // An exception at this level stops the remaining registros in the list.
                plog.GravarLog(Enums.enuTipoLog.Error, this.ToString() + ".ProcessarExportacaoWebService", null, null, null, null, null, null, null, null, null, null, null, null,
                     null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        private retProcessarRegistro ProcessarEnviarWebService(Transacao pTransacao, LogIncluir plog, fnc_exportacaoarquivo_buscaregistro_tipoenvio pRegistro)
        {
            retProcessarRegistro vRetorno = new retProcessarRegistro();

            try
            {
                // This log entry is written before any file is loaded, so every attempt records
                // the target URL.
                ExportacaoArquivoIncluirLog(pTransacao, plog, pRegistro.id
                    , string.Format("Exportando Arquivo Via WebService {0}", pRegistro.wsurlenvio));

                using (exportacaoarquivo_arquivobinarioRepositorio vRepEXAB = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                {
                    // Selects the Envio files of this registro whose situacao is Pendente,
                    // ErroEnvio or Reprocessar; files in any other state are not sent again.
                    var vLstArquivoBinario = vRepEXAB.Get(x => x.idexportacaoarquivo == pRegistro.id
                                                        && new List<int>() { (int)Enums.ExportacaoArquivoArquivoBinarioSituacao.Pendente, (int)Enums.ExportacaoArquivoArquivoBinarioSituacao.ErroEnvio, (int)Enums.ExportacaoArquivoArquivoBinarioSituacao.Reprocessar }.Contains(x.situacao)
                                                        && x.tipoarquivo == (int)Enums.ExportacaoArquivoArquivoBinarioTipo.Envio).ToList();

                    foreach (exportacaoarquivo_arquivobinario ab in vLstArquivoBinario)
                    {
                        byte[] vConteudo = null;
                        string vNomeArquivo = null;
                        string vExtensao = null;
                        // Anexo files keep their bytes in arquivobinario, found by
                        // idarquivobinario. Every other storage type carries the content on the
                        // exportacaoarquivo_arquivobinario row itself.
                        if (ab.tipoarmazenamento == (int)Enums.ExportacaoArquivoTipoArmazenamento.Anexo)
                        {
                            using (arquivobinarioRepositorio vRepAB = new arquivobinarioRepositorio(pTransacao.getContext()))
                            {
                                var wAB = vRepAB.Find(ab.idarquivobinario);
                                if (wAB != null)
                                {
                                    vConteudo = wAB.conteudoarquivo;
                                    vNomeArquivo = wAB.nomearquivo;
                                    vExtensao = wAB.extensao;
                                }
                            }
                        }
                        else
                        {
                            vConteudo = ab.conteudoarquivo;
                            vNomeArquivo = ab.nomearquivo;
                            vExtensao = ab.extensao;
                        }

                        // The first file with no content aborts the whole registro with an error
                        // message. Files already posted earlier in this loop are not undone.
                        if (vConteudo == null)
                        {
                            vRetorno.erro = true;
                            if (ab.idarquivobinario != null)
                                vRetorno.mensagem = string.Format("Processo Abortado! Arquivo binário de id {0} não encontrado.", ab.idarquivobinario);
                            else
                                vRetorno.mensagem = string.Format("Processo Abortado! Não foi possível obter o arquivo de id {0}.", ab.id);
                            return vRetorno;
                        }

                        // The name is rebuilt from the stored name without its extension plus the
                        // stored extension with dots removed. For example, nomearquivo "rel.txt"
                        // with extensao ".csv" gives "rel.csv".
                        string vFileName = string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(vNomeArquivo), vExtensao.Replace(".", ""));
                        // For .csv and .xls, the bytes are read as UTF-8 and re-encoded with
                        // Encoding.Default. The reader below decodes those same extensions with
                        // Encoding.Default, so the two steps match.
                        if (Path.GetExtension(vFileName).ToLower() == ".csv" || Path.GetExtension(vFileName).ToLower() == ".xls")
                            vConteudo = Encoding.Default.GetBytes(Encoding.UTF8.GetString(vConteudo));

                        ExportacaoArquivoIncluirLog(pTransacao, plog, pRegistro.id
                            , string.Format("Enviando arquivo {0}", vFileName));

                        // Any wstipoconteudo other than XML, JSON or PDF leaves the content type
                        // empty.
                        string vContentType = "";
                        if (pRegistro.wstipoconteudo == (int)Enums.ExportacaoArquivoWSTipoConteudo.XML)
                            vContentType = "application/xml";
                        else if (pRegistro.wstipoconteudo == (int)Enums.ExportacaoArquivoWSTipoConteudo.JSON)
                            vContentType = "application/json";
                        else if (pRegistro.wstipoconteudo == (int)Enums.ExportacaoArquivoWSTipoConteudo.PDF)
                            vContentType = "application/pdf";

                        // The HTTP verb and authentication type are cast straight from stored
                        // integers, so those values must line up with the HttpVerb and
                        // TipoAutenticacao enums.
                        RestCliente c = new RestCliente(pRegistro.wsurlenvio, (HttpVerb)pRegistro.wsmetodoenvio, vContentType, pRegistro.wsresourseenvio);
                        c.login((TipoAutenticacao)pRegistro.wstipoautenticacao, pRegistro.wsusuario, pRegistro.wssenha);
                        
                        using (exportacaoarquivo_parametroRepositorio vRepEXR = new exportacaoarquivo_parametroRepositorio(pTransacao.getContext()))
                        {
                            // A new client is built for each file, so every stored parameter of
                            // the registro is added again each time.
                            foreach (exportacaoarquivo_parametro param in vRepEXR.Get(x => x.idexportacaoarquivo == pRegistro.id).ToList())
                            {
                                c.parametros.Add(new RestParametro() { nome = param.nome, valor = param.valor, tipo = (TipoParametro)param.tipo });
                            }
                        }

                        // A certificate is attached only when the id is neither null nor 0 and its
                        // arquivobinario row exists. Its bytes and the stored password go to the
                        // client.
                        if (pRegistro.wsidarquivobinariocertificado != null && pRegistro.wsidarquivobinariocertificado != 0)
                        {
                            using (arquivobinarioRepositorio vRepAB = new arquivobinarioRepositorio(pTransacao.getContext()))
                            {
                                var vArquivo = vRepAB.Find(pRegistro.wsidarquivobinariocertificado.Value);
                                if (vArquivo != null)
                                {
                                    c.certificado = vArquivo.conteudoarquivo;
                                    c.senhaCertificado = pRegistro.wssenhacertificado;
                                }
                            }

                        }
                            
                        using (MemoryStream str = new MemoryStream(vConteudo))
                        {
                            // PDF content is sent as a Base64 string of the raw bytes. All other
                            // content is sent as decoded text.
                            if (pRegistro.wstipoconteudo == (int)Enums.ExportacaoArquivoWSTipoConteudo.PDF)
                                c.postDados = Convert.ToBase64String(str.ToArray());
                            else
                            {
                                using (StreamReader sr = new StreamReader(str, (Path.GetExtension(vFileName).ToLower() == ".csv" || Path.GetExtension(vFileName).ToLower() == ".xls") ? Encoding.Default : Encoding.UTF8))
                                {
                                    c.postDados = sr.ReadToEnd();
                                    // Every leading and trailing double quote is removed. For
                                    // example, a body of ""abc" becomes abc.
                                    c.postDados = c.postDados.TrimStart('"').TrimEnd('"');
                                }
                            }
                        }


                        // HttpClientAsync and HttpClientSync map to their own client kinds; any
                        // other stored value falls back to WebRequest.
                        RestRetorno r = c.MakeRequest(pRegistro.wstipoclient == (int)Enums.ExportacaoArquivoWSTipoClient.HttpClientAsync ? TipoClient.HttpClientAsync : (pRegistro.wstipoclient == (int)Enums.ExportacaoArquivoWSTipoClient.HttpClientSync ? TipoClient.HttpClientSync : TipoClient.WebRequest));
                        // A null response is not treated as an error; the loop just moves on to
                        // the next file.
                        if (r != null)
                        {
                            // A non-success response ends the whole registro at once, and the
                            // server's description becomes the error message.
                            if (r.situacao != SituacaoRetorno.Sucesso)
                            {
                                vRetorno.erro = true;
                                vRetorno.mensagem = r.descricaoRetorno;
                                return vRetorno;
                            }
                            else if (!String.IsNullOrEmpty(r.descricaoRetorno))
                            {
                                // A non-empty reply is stored as a new Retorno binary with
                                // situacao 3 and tipoarmazenamento 1. It is named after the sent
                                // file's id, for example retorno_id57 with extension ret.
                                exportacaoarquivo_arquivobinario arq = new exportacaoarquivo_arquivobinario();
                                arq.idexportacaoarquivo = pRegistro.id;
                                arq.situacao = 3;
                                arq.tipoarmazenamento = 1;
                                arq.tipoarquivo = (int)Enums.ExportacaoArquivoArquivoBinarioTipo.Retorno;
                                arq.nomearquivo = string.Format("retorno_id{0}", ab.id);
                                arq.extensao = "ret";
                                // The reply text is stored as bytes in Encoding.Default, and its
                                // length in bytes goes into tamanho.
                                arq.conteudoarquivo = Encoding.Default.GetBytes(r.descricaoRetorno);
                                arq.tamanho = arq.conteudoarquivo.Length;
                                arq.dtinc = DateTime.Now;
                                vRepEXAB.Adicionar(arq);

                                // SaveAll runs before the database function, which receives both
                                // the registro id and arq.id.
                                vRepEXAB.SaveAll();

                                if (r.situacao == SituacaoRetorno.Sucesso)
                                {
                                    fnc_exportacaoarquivo_processar_retornows wRetornoProcessarRetorno = new fnc_exportacaoarquivo_processar_retornowsFuncao(pTransacao.getContext()).Executar(pRegistro.id, arq.id);
                                    // A failure while processing the reply is only logged; the
                                    // send itself still counts as successful.
                                    if (wRetornoProcessarRetorno.erro)
                                    {
                                        ExportacaoArquivoIncluirLog(pTransacao, plog, pRegistro.id, 
                                            string.Format("Erro Processar Retorno: {0}; ExceptionContext: {1};", wRetornoProcessarRetorno.mensagem, string.IsNullOrEmpty(wRetornoProcessarRetorno.exceptioncontext) ? "" : wRetornoProcessarRetorno.exceptioncontext));
                                    }
                                }
                            }
                        }
                    }

                    // This is reached only when no file caused an early return, including when
                    // there were no pending files at all.
                    vRetorno.erro = false;
                    vRetorno.mensagem = @"Sucesso!!";
                }

            }
            catch (Exception ex)
            {
                plog.GravarLog(Enums.enuTipoLog.Error, this.ToString() + ".ProcessarEnviarWebService", null, null, null, null, null, null, null, null, null, null, null, null,
                     null, null, ex, EventoWindowsLog, EventoWindowsFonte);

                // The message, inner exception and stack trace are joined into the returned
                // message, with nulls turned into empty strings. The caller then writes this text
                // to the export log.
                string MessEx = ex.Message == null ? "" : ex.Message;
                string InneEx = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string StacEx = ex.StackTrace == null ? "" : ex.StackTrace;

                vRetorno.erro = true;
                vRetorno.mensagem = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}",
                        MessEx, InneEx, StacEx);
            }

            return vRetorno;
        }
        #endregion

        #region Servicos GeracaoEmailOcorrencia
        //=========================================================================================================================================
        /// <summary>
        /// Processa informações de acordo com fila GeracaoEmailOcorrencia
        /// </summary>
        public void ExecutarProcedimentoProcessarGeracaoEmailOcorrencia()
        {
            try
            {
                // One transaction and one log serve every pass of the loop.
                using (Transacao vTransacao = new Transacao())
                {
                    LogIncluir plog = new LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.MelbeLixSvc3, EventoWindowsLog, EventoWindowsFonte, vTransacao.getContext());
                    vTransacao.SetProcedureLog(plog.GravaLog);

                    // The loop runs while bNonStop is true. If
                    // ParametroSistema.ProcessarGeracaoEmailOcorrencia is off, it leaves after a
                    // single pass.
                    while (bNonStop)
                    {
                        ProcessarGeracaoEmailOcorrencia(vTransacao, plog);

                        if (!ParametroSistema.ProcessarGeracaoEmailOcorrencia)
                            break;

                        // bNonStop is checked again, so a stop request made during processing
                        // skips the sleep. BuscaTempoPadrao(5, 1) supplies the wait between
                        // passes.
                        if (bNonStop)
                            Thread.Sleep(BuscaTempoPadrao(5, 1));
                    }
                }
            }
            catch (Exception exSrv)

            {
                // Any exception ends the loop for good and is written to the Windows event log.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, exSrv);
            }
        }

        public void ProcessarGeracaoEmailOcorrencia(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (ocorrencia_filaemailRepositorio wRepOcorrenciaFilaEmail = new ocorrencia_filaemailRepositorio(pTransacao.getContext()))
                {
                    // Only Aberta queue entries included within the last
                    // DiaAnteriorProcessarDocumento days are picked up. For example, with 3,
                    // entries older than three days stay in the queue.
                    var dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);

                    var vLstOcorrenciaFilaEmail = wRepOcorrenciaFilaEmail.Get(x => x.situacaoemail == (int)Enums.enuOcorrenciaEmailSituacao.Aberta && x.dtinc >= dtInclusaoFiltro).ToList();

                    foreach (ocorrencia_filaemail x in vLstOcorrenciaFilaEmail)
                    {
                        // Entries are handed on one at a time; an exception from one entry stops
                        // the rest of this pass.
                        ProcessarGeracaoEmailOcorrenciaItem(pTransacao, plog, x);
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(Enums.enuTipoLog.Error, this.ToString() + ".ProcessarGeracaoEmailOcorrencia", null, null, null, null, null, null, null, null, null, null, null, null,
                     null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }
        #endregion
    }
}
