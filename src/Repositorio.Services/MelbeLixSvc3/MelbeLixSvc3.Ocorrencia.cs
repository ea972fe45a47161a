/*
 * Turns one queued occurrence-email record into an outgoing email export record inside one
 * transaction. ProcessarGeracaoEmailOcorrenciaItem loads the email configuration and runs its SQL
 * query. Parameter values come from montaParametroQuery, and replaceQuery rewrites the
 * placeholders. The method fills subject and body from the first row, sends matching links to a
 * REST encryption service, and inserts an exportacaoarquivo row with optional attachments,
 * separate or zipped. The queue item is then marked done. Any failure rolls back and marks the
 * queue item failed with an error log. Both helpers must see the same unrewritten query text.
 */
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using Repositorio.DAL.Contexto;
using System.Text.RegularExpressions;

namespace Repositorio.Services.MelbeLixSvc3
{
    public partial class MelbeLixSvc3
    {
        /// <summary>
        /// Errors never leave this method. The inner catch rolls back and records the failure on
        /// the queue row. The outer catch only logs exceptions from Begin, from Rollback, or from
        /// that failure update.
        /// </summary>
        public void ProcessarGeracaoEmailOcorrenciaItem(Transacao pTransacao, LogIncluir plog, ocorrencia_filaemail pOcorFilaEmail)
        {
            // Starts as an empty list, so the no-result check below still works if the query block
            // throws before assigning it.
            List<IDictionary<string, object>> oResultadoQuery = new List<IDictionary<string, object>>();
            ocorrencia_emailconfiguracao oOcorrenciaEmailConfig = null;

            try
            {
                // All repositories below are built from pTransacao.getContext(), so everything
                // they read and write happens after Begin. It is committed at the end or rolled
                // back in the inner catch.
                pTransacao.Begin();
                try
                {
                // Buscar Configuração
                using (var ocorrenciaEmailConfigRepository = new ocorrencia_emailconfiguracaoRepositorio(pTransacao.getContext()))
                {
                    // The configuration is keyed by grupo, empresa, ocorrencia and
                    // tipodocumentoorigem of the queued item.
                    oOcorrenciaEmailConfig = ocorrenciaEmailConfigRepository.Find(pOcorFilaEmail.grupo, pOcorFilaEmail.empresa, pOcorFilaEmail.ocorrencia, pOcorFilaEmail.tipodocumentoorigem);

                    if (oOcorrenciaEmailConfig == null)
                        throw new Exception("Processo Abortado! Erro ao buscar configuração, nenhuma configuração encontrada.");

                    // Abort only when ativoinativo is 2 and dtinativo is already past. A
                    // configuration marked 2 with a future dtinativo is still used.
                    if (oOcorrenciaEmailConfig.ativoinativo == 2 && oOcorrenciaEmailConfig.dtinativo < DateTime.Now)
                        throw new Exception("Processo Abortado! Erro ao buscar configuração, configuração inativa.");

                    // The body is replaced by the result of a database function called with the
                    // queue id. Placeholders in that result are substituted further down, not the
                    // earlier content.
                    pOcorFilaEmail.emailconteudo = new fnc_ocorrencia_processar_motafilaemail_posicaoveiculoFuncao(pTransacao.getContext()).Executar(pOcorFilaEmail.id);

                    // Must run on the raw query, before the next line removes the "{? PARAM name}"
                    // tokens it scans for. Example: "WHERE ocorrencia = {? PARAM ocorrencia}"
                    // yields {"@pocorrencia": value}, and the next line turns the text into "WHERE
                    // ocorrencia = @pocorrencia".
                    var param = montaParametroQuery(oOcorrenciaEmailConfig.emailquery, pOcorFilaEmail);

                    oOcorrenciaEmailConfig.emailquery = replaceQuery(oOcorrenciaEmailConfig.emailquery);
                    try
                    {
                        // ToList materializes the rows while the repository is still open. A
                        // failing query is rethrown with an abort prefix so the message stored on
                        // the queue row says where it failed.
                        oResultadoQuery = ocorrenciaEmailConfigRepository.dynamicListFromSql(oOcorrenciaEmailConfig.emailquery, param).ToList();
                    }
                    catch (Exception err)
                    {
                        throw new Exception("Processo Abortado! Erro ao executar a query : " + err.Message);
                    }
                }


                // A query returning no rows aborts the item, because subject and body need at
                // least one row to fill their placeholders.
                if (oResultadoQuery == null || oResultadoQuery.Count <= 0)
                    throw new Exception("Processo Abortado! Erro ao executar a query, nenhum resultado foi encontrado");

                // Only the first row is used for substitution; any further rows are ignored.
                pOcorFilaEmail.emailassunto = trocarParametrosEmail(pOcorFilaEmail.emailassunto, pOcorFilaEmail, oResultadoQuery.FirstOrDefault());
                pOcorFilaEmail.emailconteudo = trocarParametrosEmail(pOcorFilaEmail.emailconteudo, pOcorFilaEmail, oResultadoQuery.FirstOrDefault());

                    // Stays 0 until the sequence is drawn. The same id is then reused as the
                    // foreign key for every attachment row and for the queue row update.
                    long iCodigoExportacaoArquivo = 0;

                    using (var exportacaoArquivoRepository = new exportacaoarquivoRepositorio(pTransacao.getContext()))
                    {
                        var exportacaoArquivo = new exportacaoarquivo();
                        // The id comes from the named sequence and is set explicitly on the
                        // entity, rather than being produced by the insert.
                        iCodigoExportacaoArquivo = exportacaoArquivoRepository.Sequence("exportacaoarquivo", "arquivo");
                        exportacaoArquivo.id = iCodigoExportacaoArquivo;
                        exportacaoArquivo.tipoenvio = 1;
                        exportacaoArquivo.usuarioinclusao = 2;
                        exportacaoArquivo.grupo = pOcorFilaEmail.grupo;
                        exportacaoArquivo.empresa = pOcorFilaEmail.empresa;

                        // The document-origin identifiers of the queued item are copied onto the
                        // export row.
                        exportacaoArquivo.filial = pOcorFilaEmail.filialdocumentoorigem;
                        exportacaoArquivo.unidade = pOcorFilaEmail.unidadedocumentoorigem;
                        exportacaoArquivo.tipodocumento = pOcorFilaEmail.tipodocumentoorigem;
                        exportacaoArquivo.diferenciadornumero = pOcorFilaEmail.diferenciadornumerodocumentoorigem;
                        exportacaoArquivo.serie = pOcorFilaEmail.seriedocumentoorigem;
                        exportacaoArquivo.dtemissao = pOcorFilaEmail.dtemissaodocumentoorigem;
                        exportacaoArquivo.numerosequencia = pOcorFilaEmail.numerosequenciadocumentoorigem;
                        exportacaoArquivo.descricao = "OCORRENCIA";
                        exportacaoArquivo.bloqueado = 2;
                        exportacaoArquivo.envioarquivook = 2;
                        exportacaoArquivo.wstipoclient = 2;
                        exportacaoArquivo.dtinc = DateTime.Now;

                        // Link rewriting works on local copies. Only the body is scanned for
                        // links; the subject is copied through unchanged.
                        var sEmailConteudoCalculado = pOcorFilaEmail.emailconteudo;
                        var sEmailAssuntoCalculado = pOcorFilaEmail.emailassunto;

                        foreach (var sLink in getLink(sEmailConteudoCalculado))
                        {
                            // Links are sent for encryption only when DratevioI_Url is set and the
                            // link matches the pattern built around it. The IsNullOrEmpty test
                            // also keeps the Substring below from running on an empty string.
                            if (!string.IsNullOrEmpty(this.ParametroSistema.DratevioI_Url) && sLink.like("%" + this.ParametroSistema.DratevioI_Url + "%"))
                            {
                                string sUrl = this.ParametroSistema.DratevioI_Url;

                                // Builds the service address. A base ending in "app" becomes
                                // "app/", then "app/web/", then
                                // "app/web/services/cryptoprovider.svc/rest/". A base already
                                // ending in "/" skips the first step.
                                if (sUrl.Substring(sUrl.Length - 1, 1) != "/")
                                    sUrl = sUrl + "/";

                                // Contains checks the whole URL, so any base that already has
                                // "/web" anywhere gets no "web/" appended.
                                if (!sUrl.Contains("/web"))
                                    sUrl = sUrl + "web/";

                                sUrl = sUrl + "services/cryptoprovider.svc/rest/";

                                // One POST to the EncryptUrl operation per matching link. The body
                                // wraps the link text as the url value.
                                RestRetorno retorno = new RestCliente(sUrl, HttpVerb.POST, "application/json", "EncryptUrl")
                                {
                                    postDados = "{url:" + sLink + "} "
                                }.MakeRequest();

                                // When the call does not succeed, the link stays as it was and the
                                // email is still generated.
                                if (retorno.situacao == SituacaoRetorno.Sucesso)
                                {
                                    JObject result = JObject.Parse(retorno.descricaoRetorno);
                                    // Regex.Escape makes the link match literally, so characters
                                    // such as "?" or "." are not read as pattern syntax. Every
                                    // occurrence in the body is replaced with the returned
                                    // absoluteUrl, ignoring case.
                                    sEmailConteudoCalculado = Regex.Replace(sEmailConteudoCalculado, Regex.Escape(sLink), (string)result["absoluteUrl"],
                                    RegexOptions.IgnoreCase);
                                }
                            }
                        }

                        exportacaoArquivo.emaildestinatario = pOcorFilaEmail.emaildestinatario;
                        exportacaoArquivo.emailretorno = pOcorFilaEmail.emailretorno;
                        exportacaoArquivo.emailassunto = sEmailAssuntoCalculado;
                        exportacaoArquivo.emailconteudo = sEmailConteudoCalculado;
                        exportacaoArquivo.emailtipo = 2;
                        exportacaoArquivo.emailcopiaoculta = pOcorFilaEmail.emailcopiaoculta;
                        exportacaoArquivo.emailcopia = pOcorFilaEmail.emailcopia;
                        exportacaoArquivo.emailenviaurlanexo = 2;

                        // Saved before any attachment is written, so the attachment rows below
                        // reference an export row that already exists in the context.
                        exportacaoArquivoRepository.Adicionar(exportacaoArquivo);
                        exportacaoArquivoRepository.SaveAll();
                    }
                    // Attachments are added only when enviarcomprovante is 1. They are the
                    // binaries linked to this queue item through
                    // ocorrencia_filaemail_arquivobinario.
                    if (pOcorFilaEmail.enviarcomprovante == 1)
                    {
                        List<ArquivoParaCompactar> listaPdfsParaCompactar = new List<ArquivoParaCompactar>();
                        using (var ocorrenciaFilaEmailArquivoBinarioRepositorio = new ocorrencia_filaemail_arquivobinarioRepositorio(pTransacao.getContext()))
                        {
                            using (var arquivobinarioRepositorio = new arquivobinarioRepositorio(pTransacao.getContext()))
                            {
                                // ToList reads all link rows first, so the lookups and inserts
                                // inside the loop do not run while that query is still open.
                                foreach (var ocorrenciaFilaEmailArquivoBinario in ocorrenciaFilaEmailArquivoBinarioRepositorio.Get(x => x.idocorrencia_filaemail == pOcorFilaEmail.id).ToList())
                                {
                                    var arquivoBinario = arquivobinarioRepositorio.Find(ocorrenciaFilaEmailArquivoBinario.idarquivobinario);
                                    // One missing binary aborts the whole item. The rollback then
                                    // also discards the export row and any attachments already
                                    // saved.
                                    if (arquivoBinario == null)
                                        throw new Exception($"Processo Abortado! Não foi encontrado o IdArquivoBinarioPDF {ocorrenciaFilaEmailArquivoBinario.idarquivobinario}.");

                                    // With compactararquivo 1 the files are only gathered in
                                    // memory and zipped after the loop. Otherwise each file gets
                                    // its own attachment row right away.
                                    if (pOcorFilaEmail.compactararquivo == 1)
                                    {
                                        listaPdfsParaCompactar.Add(new ArquivoParaCompactar(arquivoBinario.nomearquivo, arquivoBinario.conteudoarquivo));
                                    }
                                    else
                                    {
                                        // A new repository is opened and saved for every file, so
                                        // each file is written as a separate insert.
                                        using (var exportacaoArquivoArquivoBinarioRepositorio = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                                        {
                                            var exportacaoArquivoArquivoBinario = new exportacaoarquivo_arquivobinario();
                                            exportacaoArquivoArquivoBinario.idexportacaoarquivo = iCodigoExportacaoArquivo;
                                            exportacaoArquivoArquivoBinario.nomearquivo = arquivoBinario.nomearquivo;
                                            exportacaoArquivoArquivoBinario.conteudoarquivo = arquivoBinario.conteudoarquivo;
                                            exportacaoArquivoArquivoBinario.situacao = 1;
                                            exportacaoArquivoArquivoBinario.tipoarmazenamento = 2;
                                            exportacaoArquivoArquivoBinario.tipoarquivo = 1;
                                            exportacaoArquivoArquivoBinario.extensao = arquivoBinario.extensao;
                                            exportacaoArquivoArquivoBinario.tamanho = arquivoBinario.tamanho;
                                            exportacaoArquivoArquivoBinario.dtinc = DateTime.Now;
                                            exportacaoArquivoArquivoBinarioRepositorio.Adicionar(exportacaoArquivoArquivoBinario);
                                            exportacaoArquivoArquivoBinarioRepositorio.SaveAll();
                                        }
                                    }
                                }
                            }
                        }

                        // The zip row is added whenever compactararquivo is 1. This includes the
                        // case where no binaries were linked, which gives CompressZip an empty
                        // list.
                        if (pOcorFilaEmail.compactararquivo == 1)
                        {
                            // Example: numerosequenciadocumentoorigem 123 and id 45 give
                            // "Comprovante_123_45", stored below as "Comprovante_123_45.zip".
                            var nomeArquivo = $"{"Comprovante"}_{pOcorFilaEmail.numerosequenciadocumentoorigem}_{pOcorFilaEmail.id}";
                            var bConteudoArquivo = ArquivoCompactado.CompressZip(listaPdfsParaCompactar);
                            using (var exportacaoArquivoArquivoBinarioRepositorio = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                            {
                                var exportacaoArquivoArquivoBinario = new exportacaoarquivo_arquivobinario();
                                exportacaoArquivoArquivoBinario.idexportacaoarquivo = iCodigoExportacaoArquivo;
                                exportacaoArquivoArquivoBinario.nomearquivo = $"{nomeArquivo}.zip";
                                exportacaoArquivoArquivoBinario.conteudoarquivo = bConteudoArquivo;
                                exportacaoArquivoArquivoBinario.situacao = 1;
                                exportacaoArquivoArquivoBinario.tipoarmazenamento = 2;
                                exportacaoArquivoArquivoBinario.tipoarquivo = 1;
                                exportacaoArquivoArquivoBinario.extensao = "zip";
                                // tamanho is the byte length of the compressed content, not the
                                // sum of the original file sizes.
                                exportacaoArquivoArquivoBinario.tamanho = bConteudoArquivo.Length;
                                exportacaoArquivoArquivoBinario.dtinc = DateTime.Now;
                                exportacaoArquivoArquivoBinarioRepositorio.Adicionar(exportacaoArquivoArquivoBinario);
                                exportacaoArquivoArquivoBinarioRepositorio.SaveAll();
                            }
                        }
                    }
                    // The queue row is loaded fresh, and only the three named columns are passed
                    // to Atualizar. Subject and body changes made on pOcorFilaEmail are not
                    // written back through this update.
                    using (var ocorrenciaFilaEmailRepositorio = new ocorrencia_filaemailRepositorio(pTransacao.getContext()))
                    {
                        var ocorrenciaFilaEmail = ocorrenciaFilaEmailRepositorio.Find(pOcorFilaEmail.id);
                        // 2 is the value set on the success path. The catch sets 4 instead, and
                        // logenvio is cleared so no earlier error text remains.
                        ocorrenciaFilaEmail.situacaoemail = 2;
                        ocorrenciaFilaEmail.idexportacaoarquivo = iCodigoExportacaoArquivo;
                        ocorrenciaFilaEmail.logenvio = null;
                        ocorrenciaFilaEmailRepositorio.Atualizar(ocorrenciaFilaEmail, "situacaoemail", "idexportacaoarquivo", "logenvio");
                        ocorrenciaFilaEmailRepositorio.SaveAll();
                    }
                    // Commit runs only after the export row, its attachments and the queue status
                    // are all saved.
                    pTransacao.Commit();
                }
                catch (Exception ex)
                {
                    // Rollback comes first and discards the partial export. The failure status is
                    // written afterwards, so the rollback cannot undo it. If this update throws,
                    // the outer catch logs it.
                    pTransacao.Rollback();
                    using (var ocorrenciaFilaEmailRepositorio = new ocorrencia_filaemailRepositorio(pTransacao.getContext()))
                    {
                        var ocorrenciaFilaEmail = ocorrenciaFilaEmailRepositorio.Find(pOcorFilaEmail.id);
                        ocorrenciaFilaEmail.situacaoemail = 4;
                        ocorrenciaFilaEmail.idexportacaoarquivo = null;
                        // Double quotes in the message become single quotes so the text stays
                        // inside the quoted value under key "999". Example: Falha "x" is stored as
                        // { "999" : "Falha 'x'"}.
                        ocorrenciaFilaEmail.logenvio = "{ \"999\" : \"" + ex.Message.Replace("\"", "'") + "\"}";
                        ocorrenciaFilaEmailRepositorio.Atualizar(ocorrenciaFilaEmail, "situacaoemail", "idexportacaoarquivo", "logenvio");
                        ocorrenciaFilaEmailRepositorio.SaveAll();
                    }
                    plog.GravarLog(enuTipoLog.ERROR, this.ToString() + ".ProcessarGeracaoEmailOcorrenciaItem", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                }
            }
            catch (Exception ex)
            {
                // Only reached when Begin, Rollback or the failure update throws. The queue row
                // may then keep its earlier status.
                plog.GravarLog(enuTipoLog.ERROR, this.ToString() + ".ProcessarGeracaoEmailOcorrenciaItem", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        public Dictionary<string, object> montaParametroQuery(string pQuery, ocorrencia_filaemail pOcorFilaEmail)
        {
            var ret = new Dictionary<string, object>();

            foreach (var param in pQuery.GetSubStrings("{? PARAM ", "}"))
            {
                // A token can appear several times in the query. This check stops Dictionary.Add
                // from throwing on the repeated key, so each parameter is added once.
                if (ret.Where(j => j.Key == "@p" + param).Count() == 0)
                {
                    switch (param)
                    {
                        case "tipodocumentoorigem":
                            ret.Add("@ptipodocumentoorigem", pOcorFilaEmail.tipodocumentoorigem);
                            // continue moves straight to the next token; here it has the same
                            // effect a break would.
                            continue;
                        case "grupodocumentoorigem":
                            ret.Add("@pgrupodocumentoorigem", pOcorFilaEmail.grupodocumentoorigem);
                            continue;
                        case "empresadocumentoorigem":
                            ret.Add("@pempresadocumentoorigem", pOcorFilaEmail.empresadocumentoorigem);
                            continue;
                        case "filialdocumentoorigem":
                            ret.Add("@pfilialdocumentoorigem", pOcorFilaEmail.filialdocumentoorigem);
                            continue;
                        case "unidadedocumentoorigem":
                            ret.Add("@punidadedocumentoorigem", pOcorFilaEmail.unidadedocumentoorigem);
                            continue;
                        case "cnpjcpfcodigoemissordocumentoorigem":
                            ret.Add("@pcnpjcpfcodigoemissordocumentoorigem", pOcorFilaEmail.cnpjcpfcodigoemissordocumentoorigem == null ? "" : pOcorFilaEmail.cnpjcpfcodigoemissordocumentoorigem);
                            continue;
                        case "dtemissaodocumentoorigem":
                            // A missing emission date is sent as the current time, so the query
                            // still gets a value.
                            ret.Add("@pdtemissaodocumentoorigem", pOcorFilaEmail.dtemissaodocumentoorigem == null ? DateTime.Now : pOcorFilaEmail.dtemissaodocumentoorigem);
                            continue;
                        case "diferenciadornumerodocumentoorigem":
                            ret.Add("@pdiferenciadornumerodocumentoorigem", pOcorFilaEmail.diferenciadornumerodocumentoorigem == null ? 0 : pOcorFilaEmail.diferenciadornumerodocumentoorigem);
                            continue;
                        case "seriedocumentoorigem":
                            ret.Add("@pseriedocumentoorigem", pOcorFilaEmail.seriedocumentoorigem == null ? 0 : pOcorFilaEmail.seriedocumentoorigem);
                            continue;
                        case "numerosequenciadocumentoorigem":
                            ret.Add("@pnumerosequenciadocumentoorigem", pOcorFilaEmail.numerosequenciadocumentoorigem);
                            continue;
                        case "filialdigitadodocumentoorigem":
                            ret.Add("@pfilialdigitadodocumentoorigem", pOcorFilaEmail.filialdigitadodocumentoorigem == null ? 0 : pOcorFilaEmail.filialdigitadodocumentoorigem);
                            continue;
                        case "unidadedigitadodocumentoorigem":
                            ret.Add("@punidadedigitadodocumentoorigem", pOcorFilaEmail.unidadedigitadodocumentoorigem == null ? 0 : pOcorFilaEmail.unidadedigitadodocumentoorigem);
                            continue;
                        case "sequenciadocumentoorigem":
                            ret.Add("@psequenciadocumentoorigem", pOcorFilaEmail.sequenciadocumentoorigem == null ? 0 : pOcorFilaEmail.sequenciadocumentoorigem);
                            continue;
                        case "grupomanifesto":
                            ret.Add("@pgrupomanifesto", pOcorFilaEmail.grupomanifesto == null ? 0 : pOcorFilaEmail.grupomanifesto);
                            continue;
                        case "empresamanifesto":
                            ret.Add("@pempresamanifesto", pOcorFilaEmail.empresamanifesto == null ? 0 : pOcorFilaEmail.empresamanifesto);
                            continue;
                        case "filialmanifesto":
                            ret.Add("@pfilialmanifesto", pOcorFilaEmail.filialmanifesto == null ? 0 : pOcorFilaEmail.filialmanifesto);
                            continue;
                        case "unidademanifesto":
                            ret.Add("@punidademanifesto", pOcorFilaEmail.unidademanifesto == null ? 0 : pOcorFilaEmail.unidademanifesto);
                            continue;
                        case "diferenciadornumeromanifesto":
                            ret.Add("@pdiferenciadornumeromanifesto", pOcorFilaEmail.diferenciadornumeromanifesto == null ? 0 : pOcorFilaEmail.diferenciadornumeromanifesto);
                            continue;
                        case "seriemanifesto":
                            ret.Add("@pseriemanifesto", pOcorFilaEmail.seriemanifesto == null ? 0 : pOcorFilaEmail.seriemanifesto);
                            continue;
                        case "numerosequenciamanifesto":
                            ret.Add("@pnumerosequenciamanifesto", pOcorFilaEmail.numerosequenciamanifesto == null ? 0 : pOcorFilaEmail.numerosequenciamanifesto);
                            continue;
                        case "ocorrencia":
                            ret.Add("@pocorrencia", pOcorFilaEmail.ocorrencia);
                            continue;
                        case "numeronotafiscaldocumentoorigem":
                            ret.Add("@pnumeronotafiscaldocumentoorigem", pOcorFilaEmail.numeronotafiscaldocumentoorigem);
                            continue;

                    }
                }

            }
            // Keys match the "@p" names that replaceQuery writes into the query text, provided
            // both switches list the same names.
            return ret;
        }

        public string replaceQuery(string pTextoAlteracao)
        {
            // The scan runs over this untouched copy while pTextoAlteracao is rewritten, so
            // replacements never change the list being iterated.
            string originalCor = pTextoAlteracao;
            string pegaCor = string.Empty;

            foreach (var param in originalCor.GetSubStrings("{? PARAM ", "}"))
            {
                // Example: the name "ocorrencia" gives "@pocorrencia". String.Replace swaps all
                // its occurrences in one pass, so later repeats of the same name find nothing left
                // to replace.
                pegaCor = "@p" + param;

                switch (param)
                {
                    case "tipodocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM tipodocumentoorigem}", pegaCor);
                        break;
                    case "grupodocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM grupodocumentoorigem}", pegaCor);
                        break;
                    case "empresadocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM empresadocumentoorigem}", pegaCor);
                        break;
                    case "filialdocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM filialdocumentoorigem}", pegaCor);
                        break;
                    case "unidadedocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM unidadedocumentoorigem}", pegaCor);
                        break;
                    case "cnpjcpfcodigoemissordocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM cnpjcpfcodigoemissordocumentoorigem}", pegaCor);
                        break;
                    case "dtemissaodocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM dtemissaodocumentoorigem}", pegaCor);
                        break;
                    case "diferenciadornumerodocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM diferenciadornumerodocumentoorigem}", pegaCor);
                        break;
                    case "seriedocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM seriedocumentoorigem}", pegaCor);
                        break;
                    case "numerosequenciadocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM numerosequenciadocumentoorigem}", pegaCor);
                        break;
                    case "filialdigitadodocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM filialdigitadodocumentoorigem}", pegaCor);
                        break;
                    case "unidadedigitadodocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM unidadedigitadodocumentoorigem}", pegaCor);
                        break;
                    case "sequenciadocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM sequenciadocumentoorigem}", pegaCor);
                        break;
                    case "grupomanifesto":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM grupomanifesto}", pegaCor);
                        break;
                    case "empresamanifesto":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM empresamanifesto}", pegaCor);
                        break;
                    case "filialmanifesto":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM filialmanifesto}", pegaCor);
                        break;
                    case "unidademanifesto":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM unidademanifesto}", pegaCor);
                        break;
                    case "diferenciadornumeromanifesto":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM diferenciadornumeromanifesto}", pegaCor);
                        break;
                    case "seriemanifesto":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM seriemanifesto}", pegaCor);
                        break;
                    case "numerosequenciamanifesto":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM numerosequenciamanifesto}", pegaCor);
                        break;
                    case "ocorrencia":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM ocorrencia}", pegaCor);
                        break;
                    case "numeronotafiscaldocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM numeronotafiscaldocumentoorigem}", pegaCor);
                        break;


                }

            }
            // Returns the input unchanged when it contains no known tokens.
            return pTextoAlteracao;

        }

    }
}
