/*
 * Exports queued file records either by writing their attachments into a directory or by sending
 * them by e-mail, and then stores the outcome of each try on the matching exportacaoarquivo row.
 * ProcessarExportacaoDiretorio loops over the records and calls ProcessarEnviarDiretorio, which
 * loads each main attachment, writes it to disk and checks the written size. The e-mail path first
 * applies an hourly quota kept in horaLimiteEmails and qtdEmailsEnviadosHora. It then groups
 * records by grupo, empresa, filial and unidade and hands each record to ProcessarEnviarEmail.
 * Both paths update situacao, dtenvio and numerotentativaenvio, log failures and process child
 * records of parent rows, all through the one Transacao context.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;

using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using Repositorio.Util;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Entidades.Funcoes;

using System;
using System.Data;
using System.Collections.Generic;

using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
//============================================================================================
// IMPLEMENTAÇÃO SERVIÇO DE NEGÓCIOS
//============================================================================================
namespace Repositorio.Services.MelbeLixSvc3
{
    public partial class MelbeLixSvc3
    {
        #region ConfRegistrosExportacao
        /// <summary>
        /// Processar exportacao diretorios
        /// </summary>
        private void ProcessarExportacaoDiretorio(Transacao pTransacao, LogIncluir plog, List<fnc_exportacaoarquivo_buscaregistro_tipoenvio> pLstRegistro)
        {
            // The try wraps the whole loop, so an exception that escapes one record ends the run
            // for every record after it; that exception is only logged.
            try
            {
                //pega o registro e arquivo binario
                foreach (var itemDBExportacao in pLstRegistro)
                {
                    // ProcessarEnviarDiretorio catches its own exceptions and always returns a
                    // result, so the status update below runs for every record the loop reaches.
                    var retProcessar = ProcessarEnviarDiretorio(pTransacao, plog, itemDBExportacao);

                    using (var repo_exportacaoarquivo = new exportacaoarquivoRepositorio(pTransacao.getContext()))
                    {
                        // The row is read again by id through the repository, so the status change
                        // is applied to the stored exportacaoarquivo row.
                        var exportacaoArquivo = repo_exportacaoarquivo.Find(itemDBExportacao.id);

                        if (exportacaoArquivo != null)
                        {
                            if (retProcessar.erro)
                            {
                                // A failed write leaves no send date; dtenvio is set only on
                                // success.
                                exportacaoArquivo.situacao = (int)ExportacaoArquivoSituacao_Enum.pErroArmazenamento;
                                exportacaoArquivo.dtenvio = null;
                            }
                            else
                            {
                                exportacaoArquivo.situacao = (int)ExportacaoArquivoSituacao_Enum.pArmazenado;
                                exportacaoArquivo.dtenvio = DateTime.Now;
                            }
                            // The attempt counter goes up on success and on failure alike, so it
                            // counts every try.
                            exportacaoArquivo.numerotentativaenvio = exportacaoArquivo.numerotentativaenvio + 1;
                            // Only these three columns are written. Other fields of the reloaded
                            // row are left as stored.
                            repo_exportacaoarquivo.Atualizar(exportacaoArquivo, new string[] { "situacao", "dtenvio", "numerotentativaenvio" });
                            repo_exportacaoarquivo.SaveAll();
                        }
                        else
                        {
                            // When the row is missing, no status is saved. The error log below and
                            // the child processing still run for this record.
                            string erro = string.Format("Processo Abortado! Registro exportação arquivo de código {0} não encontrado.", itemDBExportacao.id);
                            plog.GravarLog(enuTipoLog.Erro, ToString() + ".ProcessarExportacaoDiretorio.Registro", erro);
                        }
                    }
                    // The failure message goes into the record's own export log after the status
                    // has been saved.
                    if (retProcessar.erro)
                    {
                        ExportacaoArquivoIncluirLog(pTransacao, plog, itemDBExportacao.id, retProcessar.mensagem);
                    }
                    // Incluir processo de filhos caso exista
                    if (itemDBExportacao.registropai == 1)
                    {
                        // A registropai value of 1 marks a parent record. Its children are
                        // processed whether this record's export worked or failed.
                        ProcessarExportacaoRegistrosFilhos(itemDBExportacao.id, pTransacao, plog);
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception goes to the service log together with the Windows event log name
                // and source, with all other optional fields left null.
                plog.GravarLog(
                    enuTipoLog.Erro,
                    ToString() + ".ProcessarExportacaoDiretorio",
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    ex,
                    EventoWindowsLog,
                    EventoWindowsFonte);
            }
        }
        /// <summary>
        /// Writes every pending main attachment of one export record into
        /// pRegistro.diretorioexportacao and returns erro and mensagem. It stops at the first
        /// attachment that fails, and files already written for earlier attachments stay in the
        /// directory.
        /// </summary>
        private retProcessarRegistro ProcessarEnviarDiretorio(Transacao pTransacao, LogIncluir plog, fnc_exportacaoarquivo_buscaregistro_tipoenvio pRegistro)
        {
            retProcessarRegistro retorno = new retProcessarRegistro();
            // Exceptions thrown outside the per-file try are turned into an error result below, so
            // the caller always gets a result object.
            try
            {
                //metodo para salvar
                if (string.IsNullOrEmpty(pRegistro.diretorioexportacao))
                {
                    // A missing directory fails the record before anything is written to its
                    // export log.
                    retorno.erro = true;
                    retorno.mensagem = "Processo Abortado! O diretório não foi informado.";
                    return retorno;
                }
                ExportacaoArquivoIncluirLog(pTransacao, plog, pRegistro.id, string.Format("Exportando Arquivo Via Diretorio {0}", pRegistro.diretorioexportacao));
                // These locals are declared once and reused on each pass of the loop below.
                byte[] byteRegistro = null;
                string nomeArquivo = null;
                string extensaoArquivo = null;
                int? tamanho_Arquivo = null;
                long? tamanho_descompressao = null;

                ExportacaoArquivoIncluirLog(pTransacao, plog, pRegistro.id, "Buscando Arquivos pendentes de envio");
                // Picks the record's attachments of type principal whose situacao is processed
                // from the database, processed from a file, or a previous storage error, so failed
                // attachments are retried. ToList loads them all before the loop starts.
                using (var repo_exportacaoarquivo_arquivobinarioRepository = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                {
                    // Lista anexos pendentes de exportação e processados como texto e binarios
                    foreach (var itemDBExportacaoArquivo in repo_exportacaoarquivo_arquivobinarioRepository.Get(x => x.idexportacaoarquivo == pRegistro.id && (new List<int>() {
                        ExportacaoArquivoSituacao_Enum.pProcessado_Bancodados,
                        ExportacaoArquivoSituacao_Enum.pProcessado_Arquivo,
                        ExportacaoArquivoSituacao_Enum.pErroArmazenamento }).Contains(x.situacao) && x.tipoarquivo == TipoArquivo_Enum.pPrincipal).ToList())
                    {
                        // Reset on each pass so that an attachment whose content is not found
                        // cannot reuse the bytes, name or size left from the previous one.
                        byteRegistro = null;
                        nomeArquivo = null;
                        extensaoArquivo = null;
                        tamanho_Arquivo = null;

                        // Salvar arquivo no banco de dados
                        if (itemDBExportacaoArquivo.tipoarmazenamento == TipoArmazenamentoExportacao_Enum.pBancoDados)
                        {
                            // With database storage the content sits in the arquivobinario row
                            // that idarquivobinario points to, so it is looked up there.
                            using (var repo_arquivobinario = new arquivobinarioRepositorio(pTransacao.getContext()))
                            {
                                var arquivoBinario = repo_arquivobinario.Find(itemDBExportacaoArquivo.idarquivobinario);
                                if (arquivoBinario != null)
                                {
                                    byteRegistro = arquivoBinario.conteudoarquivo;
                                    nomeArquivo = arquivoBinario.nomearquivo;
                                    extensaoArquivo = arquivoBinario.extensao;
                                    tamanho_Arquivo = arquivoBinario.tamanho;
                                    if (tamanho_Arquivo != null)
                                    {
                                        tamanho_descompressao = tamanho_Arquivo.Value;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the content, name, extension and size are read straight
                            // from the attachment row.
                            byteRegistro = itemDBExportacaoArquivo.conteudoarquivo;
                            nomeArquivo = itemDBExportacaoArquivo.nomearquivo;
                            extensaoArquivo = itemDBExportacaoArquivo.extensao;
                            tamanho_Arquivo = itemDBExportacaoArquivo.tamanho;
                            if (tamanho_Arquivo != null)
                            {
                                tamanho_descompressao = tamanho_Arquivo.Value;
                            }
                        }

                        // No content fails the whole record. The message names the binary id when
                        // one is set, and otherwise the attachment row id.
                        if (byteRegistro == null)
                        {
                            retorno.erro = true;
                            if (itemDBExportacaoArquivo.idarquivobinario != null)
                            {
                                retorno.mensagem = string.Format("Processo Abortado! Arquivo binário de id {0} não encontrado.", itemDBExportacaoArquivo.idarquivobinario);
                            }
                            else
                            {
                                retorno.mensagem = string.Format("Processo Abortado! Não foi possível obter o arquivo de id {0}.", itemDBExportacaoArquivo.id);
                            }
                            return retorno;
                        }
                        // Builds the name from the stored file name without its extension plus the
                        // stored extension with dots removed, e.g. "relatorio.txt" with ".csv"
                        // gives "relatorio.csv". A null extension throws here, and the outer catch
                        // reports it.
                        string finalName = string.Format(@"{0}.{1}", Path.GetFileNameWithoutExtension(nomeArquivo), extensaoArquivo.Replace(".", ""));
                        // Both sides are lowercased, so "REL.CSV" matches too.
                        if (Path.GetExtension(finalName).ToLower() == ".csv" || Path.GetExtension(finalName).ToLower() == ".xls")
                        {
                            // CSV and XLS content is decoded as UTF-8 and encoded again with
                            // Encoding.Default, the process default encoding. The size check below
                            // uses these converted bytes.
                            byteRegistro = Encoding.Default.GetBytes(Encoding.UTF8.GetString(byteRegistro));
                        }
                        // Exceptions during the write or the size check are handled here. The
                        // partial file is removed and the exception details become the result
                        // message.
                        try
                        {
                            // Holds the in-memory length that the file on disk is later compared
                            // with; -1 only until the stream is opened.
                            long tamanhoArquivoOrigem = -1;
                            using (var stream = new MemoryStream(byteRegistro))
                            {
                                tamanhoArquivoOrigem = stream.Length;
                                ExportacaoArquivoIncluirLog(pTransacao, plog, pRegistro.id, string.Format("Gravando arquivo {0}", finalName));
                                // gravarArquivo reports failure by returning false. That fails the
                                // record without the delete that the catch branch does.
                                if (!(Arquivo.gravarArquivo(Path.Combine(pRegistro.diretorioexportacao, string.Format(@"{0}", finalName)), stream)))
                                {
                                    retorno.erro = true;
                                    retorno.mensagem = string.Format("Processo Abortado! Não foi possivel salvar o arquivo {0} no diretório {1}", finalName, pRegistro.diretorioexportacao);
                                    return retorno;
                                }
                            }
                            // Verifica se arquivo foi gravado corretamente comparando tamanho arquivo em memória e no arquivo fisico no REDE

                            ExportacaoArquivoIncluirLog(pTransacao, plog, pRegistro.id, string.Format("Verificando Arquivo Gravado {0}", finalName));
                            // The file is measured at the same combined path it was written to. A
                            // result of -1 is treated below as a size that could not be read.
                            var tamanhoArquivoDiretorio = Arquivo.tamanhoArquivo(Path.Combine(pRegistro.diretorioexportacao, string.Format(@"{0}", finalName)));
                            if (tamanhoArquivoOrigem != tamanhoArquivoDiretorio)
                            {
                                // A size that cannot be read is only logged. The file is kept and
                                // the attachment counts as written.
                                if (tamanhoArquivoDiretorio == -1)
                                {
                                    ExportacaoArquivoIncluirLog(pTransacao, plog, pRegistro.id, string.Format("Não foi possível obter o tamanho do arquivo {0} no diretório.", finalName));
                                }
                                else
                                {
                                    // A readable size that differs from the in-memory length is
                                    // treated as corruption. The file is deleted and the record
                                    // fails.
                                    Arquivo.excluirArquivo(Path.Combine(pRegistro.diretorioexportacao, string.Format(@"{0}", finalName)));
                                    retorno.erro = true;
                                    retorno.mensagem = string.Format("Processo Abortado! O arquivo {0} foi corrompido ", finalName);
                                    return retorno;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Logged under the ProcessarExportacaoDiretorio label, like the other
                            // catch blocks in this path.
                            plog.GravarLog(
                                enuTipoLog.Erro,
                                ToString() + ".ProcessarExportacaoDiretorio",
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                null,
                                ex,
                                EventoWindowsLog,
                                EventoWindowsFonte);
                            ExportacaoArquivoIncluirLog(pTransacao, plog, pRegistro.id, string.Format("Ocorreu um erro ao tentar exportar o arquivo {0}", finalName));
                            try
                            {
                                // The cleanup delete is wrapped in an empty catch, so a failed
                                // delete cannot hide the original exception, which is reported
                                // below.
                                Arquivo.excluirArquivo(Path.Combine(pRegistro.diretorioexportacao, string.Format(@"{0}", finalName)));
                            }
                            catch { }
                            // Null parts of the exception become empty strings, so the message can
                            // always be formatted.
                            string msg = ex.Message == null ? "" : ex.Message;
                            string descr = ex.InnerException == null ? "" : ex.InnerException.ToString();
                            string stack = ex.StackTrace == null ? "" : ex.StackTrace;
                            retorno.erro = true;
                            // Message, inner exception and stack trace are put on separate lines;
                            // the caller later stores this text in the record's export log.
                            retorno.mensagem = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", msg, descr, stack);
                            return retorno;
                        }
                    }
                    // Reached only when every matching attachment was written and checked. A
                    // record with no matching attachments also ends here and counts as a success.
                    retorno.erro = false;
                    retorno.mensagem = "Sucesso!!";
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the per-file try, such as the attachment query, the
                // binary lookup or the file-name build.
                plog.GravarLog(
                    enuTipoLog.Erro,
                    ToString() + ".ProcessarExportacaoDiretorio",
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    ex,
                    EventoWindowsLog,
                    EventoWindowsFonte);
                string msg = ex.Message == null ? "" : ex.Message;
                string descr = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string stack = ex.StackTrace == null ? "" : ex.StackTrace;

                retorno.erro = true;
                retorno.mensagem = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", msg, descr, stack);
            }
            // On the early returns above, erro is already true and mensagem is already set.
            return retorno;
        }
        /// <summary>
        /// Processar exportacao de email
        /// </summary>
        private void ProcessarExportacaoEmail(Transacao pTransacao, LogIncluir plog, List<fnc_exportacaoarquivo_buscaregistro_tipoenvio> pLstRegistro)
        {
            // As in the directory path, an exception escaping the group loop's own catch ends the
            // whole run and is only logged.
            try
            {
                //maximo de emails por hora é zero , assim enviamos o que estiver pendente de envio sem limite
                if (ParametroSistema.QuantidadeEmailHora != 0)
                {
                    //realiza a validação de limite de envio por hora e reset variavel caso seja hora atual
                    if (this.horaLimiteEmails != DateTime.Now.Hour)
                    {
                        // Only the hour of day is stored, so the counter resets whenever the
                        // current hour differs from the last stored one.
                        this.horaLimiteEmails = DateTime.Now.Hour;
                        this.qtdEmailsEnviadosHora = 0;
                    }

                    //verifica se limite foi atingido
                    if (this.qtdEmailsEnviadosHora >= ParametroSistema.QuantidadeEmailHora)
                    {
                        // With the quota used up, the whole list is skipped and the event is
                        // logged as Info, not as an error. The records are left unchanged.
                        var erro = string.Format("Processo Abortado! Limite de e-mail por hora {0}, enviados {1} hora validação {2}.", ParametroSistema.QuantidadeEmailHora, this.qtdEmailsEnviadosHora, this.horaLimiteEmails);
                        plog.GravarLog(enuTipoLog.Info, ToString() + ".ProcessarExportacaoEmail.LimiteHoraEmail", erro);
                        return;
                    }
                    // Cuts the list down to the quota left, e.g. a limit of 50 with 45 already
                    // sent keeps the first 5 records. The rest are not touched in this call.
                    pLstRegistro = pLstRegistro.Take(ParametroSistema.QuantidadeEmailHora - this.qtdEmailsEnviadosHora).ToList();
                }

                //percorre todos os registros de acordo com grupo , empresa , filial e unidade
                foreach (var GroupEmpresaFilialUnidade in pLstRegistro.GroupBy(x => new { x.grupo, x.empresa, x.filial, x.unidade }).Select(y => new
                {
                    y.Key.grupo,
                    y.Key.empresa,
                    y.Key.filial,
                    y.Key.unidade,
                    listDoc = y
                }))
                {
                    // Each group has its own try, so a failure in one group is logged and the loop
                    // moves on to the next group.
                    try
                    {
                        unidade unidade = null;
                        Stream anexo_Origem = null;
                        using (var repo_unidade = new unidadeRepositorio(pTransacao.getContext()))
                        {
                            // The unit is looked up once per group by its four key values and may
                            // be null. It is passed as is to every send in the group.
                            unidade = repo_unidade.Find(GroupEmpresaFilialUnidade.grupo, GroupEmpresaFilialUnidade.empresa, GroupEmpresaFilialUnidade.filial, GroupEmpresaFilialUnidade.unidade);
                        }

                        // Pega o anexo do email armazenado nos anexos blobs
                        using (var repo_blob_empresa = new blob_empresaRepositorio(pTransacao.getContext()))
                        {
                            // The company blob is matched on grupo and empresa only, so every
                            // filial and unidade of a company shares it. The first match is used.
                            var anexo_blob = repo_blob_empresa.Get(x => x.grupo == GroupEmpresaFilialUnidade.grupo
                                && x.codigo == GroupEmpresaFilialUnidade.empresa).FirstOrDefault();

                            // anexo_Origem stays null when the company has no blob or the blob has
                            // no content. Sends then go on with a null attachment stream.
                            if (anexo_blob != null)
                            {
                                if (anexo_blob.arquivo != null)
                                {
                                    //retorna anexo de acordo com empresa
                                    anexo_Origem = Arquivo.generateStreamFromByte(anexo_blob.arquivo);
                                }
                            }
                        }
                        // Pega os dados do ssl Protocol 
                        var protocol = GetSslProtocols(pTransacao, plog, GroupEmpresaFilialUnidade.grupo, GroupEmpresaFilialUnidade.empresa, GroupEmpresaFilialUnidade.filial, GroupEmpresaFilialUnidade.unidade);

                        //envia todos os documentos
                        foreach (var itemDBImportacao in GroupEmpresaFilialUnidade.listDoc)
                        {
                            // The same stream and SSL protocol value are passed to every record in
                            // the group.
                            retProcessarRegistro retorno = ProcessarEnviarEmail(pTransacao, plog, itemDBImportacao, unidade, protocol, anexo_Origem);

                            using (var repo_exportacaoarquivo = new exportacaoarquivoRepositorio(pTransacao.getContext()))
                            {
                                var exportacaoArquivo = repo_exportacaoarquivo.Find(itemDBImportacao.id);
                                if (exportacaoArquivo != null)
                                {
                                    if (retorno.erro)
                                    {
                                        // A failed send clears the message id and send date, so
                                        // only successful sends keep them.
                                        exportacaoArquivo.situacao = ExportacaoArquivoSituacao_Enum.pErroArmazenamento;
                                        exportacaoArquivo.emailidmensagem = null;
                                        exportacaoArquivo.dtenvio = null;
                                    }
                                    else
                                    {
                                        exportacaoArquivo.situacao = ExportacaoArquivoSituacao_Enum.pArmazenado;
                                        // The message id from the send result is stored with the
                                        // row.
                                        exportacaoArquivo.emailidmensagem = retorno.idmensagem;
                                        exportacaoArquivo.dtenvio = DateTime.Now;
                                    }
                                    exportacaoArquivo.numerotentativaenvio = exportacaoArquivo.numerotentativaenvio + 1;
                                    // Same update as the directory path, plus emailidmensagem.
                                    repo_exportacaoarquivo.Atualizar(exportacaoArquivo, new string[] { "situacao", "emailidmensagem", "dtenvio", "numerotentativaenvio" });
                                    repo_exportacaoarquivo.SaveAll();
                                }
                                else
                                {
                                    // A missing row gets no status update, but the error log and
                                    // child processing below still run.
                                    var erro = string.Format("Processo Abortado! Registro exportação arquivo de código {0} não encontrado.", itemDBImportacao.id);
                                    plog.GravarLog(enuTipoLog.Erro, ToString() + ".ProcessarExportacaoEmail.Registro", erro);
                                }
                            }
                            if (retorno.erro)
                            {
                                // The send failure text is written to this record's own export
                                // log.
                                ExportacaoArquivoIncluirLog(pTransacao, plog, itemDBImportacao.id, retorno.mensagem);
                            }
                            // Incluir processo de filhos caso exista
                            if (itemDBImportacao.registropai == 1)
                            {
                                // Children of a parent record are processed whatever the outcome
                                // of the send.
                                ProcessarExportacaoRegistrosFilhos(itemDBImportacao.id, pTransacao, plog);
                            }
                        }//end listdoc
                    }
                    catch (Exception ex)
                    {
                        // Logged under the .Registro label so group failures can be told apart
                        // from failures of the whole run.
                        plog.GravarLog(
                            enuTipoLog.Erro,
                            ToString() + ".ProcessarExportacaoEmail.Registro",
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            null,
                            ex,
                            EventoWindowsLog,
                            EventoWindowsFonte);
                        // Moves on to the next grupo, empresa, filial and unidade group; the
                        // records of the failed group are left in the state they had when it
                        // failed.
                        continue;
                    }
                }//fim groupempresa
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-group try, such as an error while building the
                // groups.
                plog.GravarLog(
                    enuTipoLog.Erro,
                    ToString() + ".ProcessarExportacaoEmail",
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    null,
                    ex,
                    EventoWindowsLog,
                    EventoWindowsFonte);
            }
        }
        #endregion
    }
}
