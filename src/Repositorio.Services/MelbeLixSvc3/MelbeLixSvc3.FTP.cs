/*
 * Uploads the files attached to export records to FTP or SFTP servers and records the outcome.
 * ProcessarExportacaoSFTP groups the pending records by their full connection settings and opens
 * one SFTPHelper per group. It sends each record through ProcessarEnviarSFTP, then stamps the
 * exportacaoarquivo row with a status, send time and attempt count, and hands parent records to
 * ProcessarExportacaoRegistrosFilhos. ProcessarEnviarFTP and ProcessarEnviarSFTP share one shape:
 * select the record's eligible files, load each file's bytes from a separate binary row or from
 * the link row, build the remote name, re-encode CSV and XLS text, upload, compare the remote size
 * with the local byte count, and delete the remote copy on a mismatch or an exception. Both return
 * a retProcessarRegistro whose erro and mensagem the caller acts on; progress lines go through
 * ExportacaoArquivoIncluirLog against the export record's id, and exceptions go to plog.
 */
using Repositorio.DAL.Contexto;
using Repositorio.Entidades;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using O = Repositorio.DAL.Repositorios;

namespace Repositorio.Services.MelbeLixSvc3
{
    public partial class MelbeLixSvc3
    {
        /// <summary>
        /// Sends every eligible file of one export record through an FTP helper supplied by the
        /// caller and reports the result instead of throwing. It returns erro false with
        /// "Sucesso!!" when all files upload and pass the size check, including when the record has
        /// no eligible files. It returns erro true with a message on the first file that is
        /// missing, fails to upload or arrives with a different size.
        /// </summary>
        private retProcessarRegistro ProcessarEnviarFTP(Transacao pTransacao, LogIncluir plog, fnc_exportacaoarquivo_buscaregistro_tipoenvio pRegistro, FTPHelperExportacao pFtp)
        {
            // Every exit path below sets erro and mensagem explicitly before returning this
            // object.
            retProcessarRegistro ret = new retProcessarRegistro();

            // The outer catch covers failures outside the per-file upload block, such as the
            // repository query, the binary lookup or building the remote name, and turns them into
            // the same formatted error result.
            try
            {
                // Only link rows of this export record with tipoarquivo 1 and a situacao of 1, 3
                // or 4 are sent; other rows are ignored and do not affect the result.
                using (var _exportacao_arquivobinario = new O.exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                {
                    //obtem os arquivos binários relacionados a essa exportação
                    foreach (var _arq in _exportacao_arquivobinario.Get(x => x.idexportacaoarquivo == pRegistro.id && (new List<int>(new int[] { 1,
                                                                                                                                                 3,
                                                                                                                                                 4 }))
                                                                          .Contains(x.situacao)
                                                                          && x.tipoarquivo == 1).ToList())
                    {
                        // These hold the chosen file's data whichever storage path supplies it;
                        // conteudo staying null signals that no content was found.
                        byte[] conteudo = null;
                        string nomeArquivo = null;
                        string extensaoArquivo = null;
                        int? tamanho = null;

                        #region DadosArquivo
                        {//obtem os dados do arquivo
                            // With tipoarmazenamento 1, the bytes, name, extension and size come
                            // from the arquivobinario row referenced by idarquivobinario; any
                            // other value takes them from the link row itself.
                            if (_arq.tipoarmazenamento == 1)
                            {
                                using (var _arquivobinarioRepositorio = new O.arquivobinarioRepositorio(pTransacao.getContext()))
                                {
                                    // A missing arquivobinario row leaves all four values unset,
                                    // which the null check below turns into an error.
                                    var _arqbin = _arquivobinarioRepositorio.Find(_arq.idarquivobinario);
                                    if (_arqbin != null)
                                    {
                                        conteudo = _arqbin.conteudoarquivo;
                                        nomeArquivo = _arqbin.nomearquivo;
                                        extensaoArquivo = _arqbin.extensao;
                                        if (_arqbin.tamanho.HasValue)
                                            tamanho = _arqbin.tamanho.Value;
                                    }
                                }
                            }
                            else
                            {
                                conteudo = _arq.conteudoarquivo;
                                nomeArquivo = _arq.nomearquivo;
                                extensaoArquivo = _arq.extensao;
                                if (_arq.tamanho.HasValue)
                                    tamanho = _arq.tamanho.Value;
                            }

                            // Missing content aborts the whole record, not just this file, and
                            // files of the same record uploaded in earlier iterations stay on the
                            // server. The message names idarquivobinario whenever the link row has
                            // one, even for inline storage, and otherwise names the link row's own
                            // id.
                            if (conteudo == null)
                            {
                                ret.erro = true;
                                if (_arq.idarquivobinario != null)
                                    ret.mensagem = string.Format("Processo Abortado! Arquivo binário de id {0} não encontrado.", _arq.idarquivobinario);
                                else
                                    ret.mensagem = string.Format("Processo Abortado! Não foi possível obter o arquivo de id {0}.", _arq.id);
                                return ret;
                            }

                        }//obtem os dados do arquivo
                        #endregion DadosArquivo

                        // The remote name is the stored file name without its extension plus the
                        // stored extension with every dot removed, e.g. nomearquivo "vendas.txt"
                        // with extensao ".csv" gives "vendas.csv". A null extensao throws here,
                        // outside the upload try, so the outer catch reports it.
                        string nomeInternet = string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(nomeArquivo), extensaoArquivo.Replace(".", ""));
                        // The extension test is case-insensitive, so ".CSV" and ".Xls" are
                        // converted too.
                        if (Path.GetExtension(nomeInternet).ToLower() == ".csv" || Path.GetExtension(nomeInternet).ToLower() == ".xls")
                        {
                            // The bytes are decoded as UTF-8 and re-encoded with Encoding.Default,
                            // so the uploaded byte count can differ from the stored one; for
                            // example "é" takes two bytes in UTF-8 but one in a single-byte code
                            // page. Bytes that are not valid UTF-8 are replaced during decoding.
                            // Because the conversion runs first, the size check below is made
                            // against the converted array.
                            conteudo = Encoding.Default.GetBytes(Encoding.UTF8.GetString(conteudo));
                        }

                        //variavel para guardar o tamanho original da vaivel conteudo
                        long ntamanhoOriginalConteudoMemoryStream = -1;

                        #region Verificacao e antes de subir
                        // The stream's Length equals conteudo.Length after conversion; this
                        // becomes the expected remote size.
                        using (var sw = new MemoryStream(conteudo))
                        {
                            ntamanhoOriginalConteudoMemoryStream = sw.Length;
                        }//verificacao e antes de subir
                        #endregion VerificacaoeAntesdeSubir


                        // Exceptions from logging, uploading, the size lookup or the delete inside
                        // this block are handled per file: the remote name is deleted on a
                        // best-effort basis and the record fails.
                        try
                        {
                            #region LogInicioFTP
                            {
                                ExportacaoArquivoIncluirLog(pTransacao, plog,
                                                                        pRegistro.id,
                                                                        string.Format("Gravando arquivo {0}", nomeInternet));
                            }//logs Inicio FTP
                            #endregion LogInicioFTP

                            //FTP grava
                            pFtp.uploadByteArray(nomeInternet, conteudo);


                            #region LogVeririficando
                            {
                                ExportacaoArquivoIncluirLog(pTransacao, plog,
                                                            pRegistro.id,
                                                            string.Format("Verificando Arquivo Gravado {0}", nomeInternet));
                            }
                            #endregion LogVeririficando
                            //FTP verifica
                            long ntamanhoConteudoFTP = pFtp.listarArquivoDetalhe("", nomeInternet.ToUpper()).Size;
                            // The remote size is looked up in the current remote folder under the
                            // upper-cased name, while the upload used nomeInternet unchanged. A
                            // size of -1 is treated as unknown: it is only logged and the file
                            // counts as sent. Any other mismatch deletes the remote file and fails
                            // the record.
                            if (ntamanhoOriginalConteudoMemoryStream != ntamanhoConteudoFTP)
                            {
                                if (ntamanhoConteudoFTP == -1)
                                {
                                    #region LogErroobterTamanho
                                    {
                                        ExportacaoArquivoIncluirLog(pTransacao, plog,
                                                            pRegistro.id,
                                                            string.Format("Não foi possível obter o tamanho do arquivo {0} após upload.", nomeInternet));
                                    }
                                    #endregion LogErroobterTamanho
                                }
                                else
                                {
                                    //FTP exclui
                                    pFtp.deleteFile(nomeInternet);

                                    ret.erro = true;

                                    ret.mensagem = string.Format("Processo Abortado! O arquivo {0} foi corrompido ", nomeInternet);

                                    // Returning here skips the remaining files of this record.
                                    return ret;
                                }
                            }

                        }
                        catch (Exception ex_ftp)
                        {
                            // The full exception goes to plog with the Windows event log settings;
                            // the export log only gets a short line naming the file.
                            plog.GravarLog(enuTipoLog.ERRO, ToString() + ".ProcessarEnviarFTP", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex_ftp, EventoWindowsLog, EventoWindowsFonte);

                            #region LogErro
                            {
                                ExportacaoArquivoIncluirLog(pTransacao, plog,
                                                            pRegistro.id,
                                                            string.Format("Ocorreu um erro ao tentar exportar o arquivo {0}", nomeInternet));
                            }
                            #endregion LogErro

                            //FTP exclui
                            try
                            {
                                // Failures of this cleanup delete are swallowed so they cannot
                                // replace the upload exception; the file may not exist if the
                                // upload itself failed.
                                pFtp.deleteFile(nomeInternet);
                            }
                            catch
                            {
                            }

                            // Null parts become empty strings, so the formatted message always
                            // carries all three labels.
                            string Message = ex_ftp.Message == null ? "" : ex_ftp.Message;
                            string InnerException = ex_ftp.InnerException == null ? "" : ex_ftp.InnerException.ToString();
                            string StackTrace = ex_ftp.StackTrace == null ? "" : ex_ftp.StackTrace;

                            ret.erro = true;
                            ret.mensagem = String.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", Message, InnerException, StackTrace);

                            return ret;
                        }



                    }//foreach arquivos binários a exportar

                    // This is reached only when every selected file uploaded and either matched in
                    // size or had an unknown remote size. With zero selected files the record is
                    // still reported as a success.
                    ret.erro = false;
                    ret.mensagem = "Sucesso!!";
                    
                }//using exportacao arquivo binario

            }
            catch (Exception Ex)
            {
                // The logging and message format match the per-file catch, but no remote delete is
                // attempted here.
                plog.GravarLog(enuTipoLog.ERRO, ToString() + ".ProcessarEnviarFTP", null, null, null, null, null, null, null, null, null, null, null, null, null, null, Ex, EventoWindowsLog, EventoWindowsFonte);
                string Message = Ex.Message == null ? "" : Ex.Message;
                string InnerException = Ex.InnerException == null ? "" : Ex.InnerException.ToString();
                string StackTrace = Ex.StackTrace == null ? "" : Ex.StackTrace;

                ret.erro = true;
                ret.mensagem = String.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", Message, InnerException, StackTrace);

                return ret;
            }

            // Only the success path reaches this return.
            return ret;
        }

        /// <summary>
        /// Envia por SFTP os registros da tabela exportacaoarquivo que necessitam ser exportados
        /// </summary>
        private void ProcessarExportacaoSFTP(Transacao pTransacao, LogIncluir plog, List<fnc_exportacaoarquivo_buscaregistro_tipoenvio> pLstRegistro)
        {

            // Any exception that escapes the per-account handling, such as one from the grouping,
            // is logged and not rethrown. Outcomes are visible only in the updated rows and the
            // logs.
            try
            {
                // Records with identical server, user, password, port, folder and connection type
                // share one group and one SFTP session; any difference, even only the folder,
                // opens a separate session. A null pLstRegistro throws here and lands in the outer
                // catch.
                var FTPContas = pLstRegistro.GroupBy(x => new { x.ftpservidor, x.ftpusuario, x.ftpsenha, x.ftpporta, x.ftpcaminhopasta, x.ftptipoconexao }).Select(y => new { y.Key.ftpservidor, y.Key.ftpusuario, y.Key.ftpsenha, y.Key.ftpporta, y.Key.ftpcaminhopasta, y.Key.ftptipoconexao, listDoc = y }).ToList();
                foreach (var ftpConta in FTPContas)
                {
                    // This is declared outside the try so the finally block can disconnect it. It
                    // stays null if the constructor throws, and then nothing is disconnected.
                    SFTPHelper sftp = null;

                    try
                    {

                        // The last argument is true only when ftptipoconexao is 1. A constructor
                        // failure is caught by the account-level catch and skips every record of
                        // this group, leaving their rows unchanged.
                        sftp = new SFTPHelper(ftpConta.ftpservidor,
                                                  ftpConta.ftpusuario,
                                                  ftpConta.ftpsenha,
                                                  ftpConta.ftpporta,
                                                  ftpConta.ftpcaminhopasta,
                                                  ftpConta.ftptipoconexao == 1);

                        // Records run one by one on the shared session, and a failing record does
                        // not stop the next one.
                        foreach (var v in ftpConta.listDoc)
                        {
                            try
                            {
                                //chama O SFTP

                                var ret = ProcessarEnviarSFTP(pTransacao, plog, v, sftp);



                                // Status is written through a fresh repository on the same
                                // transaction context right after each send.
                                using (var _exportacao = new O.exportacaoarquivoRepositorio(pTransacao.getContext()))
                                {
                                    var _regs = _exportacao.Find(v.id);

                                    if (_regs != null)
                                    {
                                        // On failure the row gets situacao 3 with its send time
                                        // and emailidmensagem cleared; on success it gets situacao
                                        // 2 with the current local time.
                                        if (ret.erro)
                                        {
                                            _regs.situacao = 3; //Erro
                                            _regs.emailidmensagem = null;
                                            _regs.dtenvio = null;
                                        }
                                        else
                                        {
                                            _regs.situacao = 2;
                                            _regs.dtenvio = DateTime.Now;
                                        }

                                        // Every attempt counts whether it succeeded or failed,
                                        // e.g. a row at 2 attempts becomes 3.
                                        _regs.numerotentativaenvio = _regs.numerotentativaenvio + 1;

                                        _exportacao.Atualizar(_regs, new List<string>() { "situacao", "dtenvio", "numerotentativaenvio" }.ToArray());
                                        // Saving per record stores each outcome before the next
                                        // upload starts, so a later failure does not lose earlier
                                        // statuses.
                                        _exportacao.SaveAll();
                                    }
                                    else
                                    {
                                        // A missing row is only logged; the send result is still
                                        // written to the export log below, and child processing
                                        // still runs.
                                        var mensagem = string.Format("Processo Abortado! Registro exportação arquivo de código {0} não encontrado.", v.id);
                                        plog.GravarLog(enuTipoLog.ERRO, ToString() + ".ProcessarExportacaoSFTP.Registro", mensagem);
                                    }
                                }

                                // The detailed failure message from the send step goes to the
                                // export record's log, separately from the status row.
                                if (ret.erro)
                                {
                                    #region LogErroExp
                                    {
                                        ExportacaoArquivoIncluirLog(pTransacao, plog,
                                                                    v.id,
                                                                    ret.mensagem);
                                    }
                                    #endregion LogErroExp

                                }

                                // Child records of a parent are processed whether its upload
                                // succeeded or failed.
                                if (v.registropai == 1)
                                    ProcessarExportacaoRegistrosFilhos(v.id, pTransacao, plog);

                            }
                            catch (Exception Ex)
                            {
                                // An exception raised before the status update leaves the row
                                // unchanged, and the loop moves on to the next record.
                                plog.GravarLog(enuTipoLog.ERRO, ToString() + ".ProcessarExportacaoSFTP.Registro", null, null, null, null, null, null, null, null, null, null, null, null, null, null, Ex, EventoWindowsLog, EventoWindowsFonte);
                            }
                        }
                    }
                    catch (Exception ExConta)
                    {
                        plog.GravarLog(enuTipoLog.ERRO, ToString() + ".ProcessarExportacaoSFTP.ftpConta", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ExConta, EventoWindowsLog, EventoWindowsFonte);
                    }
                    finally
                    {
                        // The session closes once per group, after all its records, even when the
                        // group failed partway.
                        if (sftp != null)
                            sftp.desconecta();
                    }
                }//foreachContas
            }
            catch (Exception Ex)
            {
                plog.GravarLog(enuTipoLog.ERRO, ToString() + ".ProcessarExportacaoSFTP", null, null, null, null, null, null, null, null, null, null, null, null, null, null, Ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// SFTP counterpart of ProcessarEnviarFTP, with the same file selection, content loading,
        /// naming, re-encoding, error messages and early exits. It differs by streaming the upload,
        /// reading the remote size by the exact name rather than an upper-cased one, and logging
        /// failures under the ProcessarExportacaoSFTP source name.
        /// </summary>
        private retProcessarRegistro ProcessarEnviarSFTP(Transacao pTransacao, LogIncluir plog, fnc_exportacaoarquivo_buscaregistro_tipoenvio pRegistro, SFTPHelper pSFtp)
        {
            retProcessarRegistro ret = new retProcessarRegistro();

            try
            {
                using (var _exportacao_arquivobinario = new O.exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                {
                    //obtem os arquivos binários relacionados a essa exportação
                    foreach (var _arq in _exportacao_arquivobinario.Get(x => x.idexportacaoarquivo == pRegistro.id && (new List<int>(new int[] { 1,
                                                                                                                                                 3,
                                                                                                                                                 4 }))
                                                                          .Contains(x.situacao)
                                                                          && x.tipoarquivo == 1).ToList())
                    {
                        byte[] conteudo = null;
                        string nomeArquivo = null;
                        string extensaoArquivo = null;
                        // This starts at -1 and is overwritten with the uploaded byte count just
                        // before the upload, so the stored size read below never takes part in the
                        // comparison.
                        long tamanho = -1;

                        #region DadosArquivo
                        {//obtem os dados do arquivo
                            if (_arq.tipoarmazenamento == 1)
                            {
                                using (var _arquivobinarioRepositorio = new O.arquivobinarioRepositorio(pTransacao.getContext()))
                                {
                                    var _arqbin = _arquivobinarioRepositorio.Find(_arq.idarquivobinario);
                                    if (_arqbin != null)
                                    {
                                        conteudo = _arqbin.conteudoarquivo;
                                        nomeArquivo = _arqbin.nomearquivo;
                                        extensaoArquivo = _arqbin.extensao;
                                        if (_arqbin.tamanho.HasValue)
                                            tamanho = _arqbin.tamanho.Value;
                                    }
                                }
                            }
                            else
                            {
                                conteudo = _arq.conteudoarquivo;
                                nomeArquivo = _arq.nomearquivo;
                                extensaoArquivo = _arq.extensao;
                                if (_arq.tamanho.HasValue)
                                    tamanho = _arq.tamanho.Value;
                            }

                            // As in the FTP path, missing content ends the record and leaves its
                            // earlier uploads in place.
                            if (conteudo == null)
                            {
                                ret.erro = true;
                                if (_arq.idarquivobinario != null)
                                    ret.mensagem = string.Format("Processo Abortado! Arquivo binário de id {0} não encontrado.", _arq.idarquivobinario);
                                else
                                    ret.mensagem = string.Format("Processo Abortado! Não foi possível obter o arquivo de id {0}.", _arq.id);
                                return ret;
                            }

                        }//obtem os dados do arquivo
                        #endregion DadosArquivo

                        // Same naming rule as the FTP path, e.g. "vendas.txt" plus ".csv" gives
                        // "vendas.csv".
                        string nomeInternet = string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(nomeArquivo), extensaoArquivo.Replace(".", ""));
                        if (Path.GetExtension(nomeInternet).ToLower() == ".csv" || Path.GetExtension(nomeInternet).ToLower() == ".xls")
                        {
                            // The conversion runs before the upload, so the stream length used as
                            // the expected size is the converted one.
                            conteudo = Encoding.Default.GetBytes(Encoding.UTF8.GetString(conteudo));
                        }

                        #region LogInicioFTP
                        {
                            // Unlike the FTP path, this log line is written outside the try, so a
                            // failure writing it goes to the outer catch and no remote delete is
                            // attempted.
                            ExportacaoArquivoIncluirLog(pTransacao, plog,
                                                                    pRegistro.id,
                                                                    string.Format("Gravando arquivo {0}", nomeInternet));
                        }//logs Inicio FTP
                        #endregion LogInicioFTP


                        try
                        {
                            // The stream wraps conteudo and is disposed as soon as upload returns.
                            using (var sw = new MemoryStream(conteudo))
                            {
                                tamanho = sw.Length;
                                pSFtp.upload(nomeInternet, sw);
                            }
                            #region LogVeririficando
                            {
                                ExportacaoArquivoIncluirLog(pTransacao, plog,
                                                            pRegistro.id,
                                                            string.Format("Verificando Arquivo Gravado {0}", nomeInternet));
                            }
                            #endregion LogVeririficando

                            // The size is looked up with nomeInternet unchanged. A value of -1 is
                            // treated as unknown and only logged, while any other difference
                            // deletes the remote file and fails the record.
                            var _sftp_size = pSFtp.buscaTamanhoArquivo(nomeInternet);

                            //SFTP verifica
                            if (tamanho != _sftp_size)
                            {

                                if (_sftp_size == -1)
                                {
                                    #region LogErroobterTamanho
                                    {
                                        ExportacaoArquivoIncluirLog(pTransacao, plog,
                                                            pRegistro.id,
                                                            string.Format("Não foi possível obter o tamanho do arquivo {0} após upload.", nomeInternet));
                                    }
                                    #endregion LogErroobterTamanho
                                }
                                else
                                {
                                    //SFTP exclui
                                    pSFtp.deleteFile(nomeInternet);

                                    ret.erro = true;

                                    ret.mensagem = string.Format("Processo Abortado! O arquivo {0} foi corrompido ", nomeInternet);

                                    // Later files of this record are not sent.
                                    return ret;
                                }
                            }

                        }
                        catch (Exception ex_ftp)
                        {
                            plog.GravarLog(enuTipoLog.ERRO, ToString() + ".ProcessarExportacaoSFTP", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex_ftp, EventoWindowsLog, EventoWindowsFonte);

                            #region LogErro
                            {
                                ExportacaoArquivoIncluirLog(pTransacao, plog,
                                                            pRegistro.id,
                                                            string.Format("Ocorreu um erro ao tentar exportar o arquivo {0}", nomeInternet));
                            }
                            #endregion LogErro

                            //SFTP exclui
                            try
                            {
                                // Errors from this cleanup delete are ignored so that the original
                                // exception's details reach the result.
                                pSFtp.deleteFile(nomeInternet);
                            }
                            catch
                            {
                            }

                            // Null parts become empty strings, so the three-part message is always
                            // complete.
                            string Message = ex_ftp.Message == null ? "" : ex_ftp.Message;
                            string InnerException = ex_ftp.InnerException == null ? "" : ex_ftp.InnerException.ToString();
                            string StackTrace = ex_ftp.StackTrace == null ? "" : ex_ftp.StackTrace;

                            ret.erro = true;
                            ret.mensagem = String.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", Message, InnerException, StackTrace);

                            return ret;
                        }



                    }//foreach arquivos binários a exportar

                    // As in the FTP path, a record with no eligible files still counts as a
                    // success.
                    ret.erro = false;
                    ret.mensagem = "Sucesso!!";

                }//using exportacao arquivo binario

            }
            catch (Exception Ex)
            {
                // Covers query, lookup and naming failures as well as a failed start-of-upload log
                // line, using the same three-part message format.
                plog.GravarLog(enuTipoLog.ERRO, ToString() + ".ProcessarExportacaoSFTP", null, null, null, null, null, null, null, null, null, null, null, null, null, null, Ex, EventoWindowsLog, EventoWindowsFonte);
                string Message = Ex.Message == null ? "" : Ex.Message;
                string InnerException = Ex.InnerException == null ? "" : Ex.InnerException.ToString();
                string StackTrace = Ex.StackTrace == null ? "" : Ex.StackTrace;

                ret.erro = true;
                ret.mensagem = String.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", Message, InnerException, StackTrace);

                return ret;
            }

            // Reached only after the loop finishes without an early return.
            return ret;
        }


    }
}
