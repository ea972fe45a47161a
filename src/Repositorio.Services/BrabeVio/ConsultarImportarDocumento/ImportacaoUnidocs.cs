/*
 * Queries a remote web service for electronic documents issued for a shipper's CNPJ on a given
 * date, waits until the query finishes, downloads each result file and imports the XML documents
 * inside it. ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador drives the flow in two phases:
 * it starts a query, then fetches the query's result list, then downloads each listed file. Each
 * file goes to ImportarArquivo, which unpacks the zip into a temporary folder and passes every XML
 * to IncluirXmlDocumentoEletronico. The session id is kept on the integration record; when the
 * service rejects it, BuscarIDSessao authenticates again and saves the new id before the query is
 * repeated. Waits use Thread.Sleep on the calling thread, and errors are written through plog
 * instead of being thrown.
 */
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Services.WS.Unidocs.Autenticacao;
using Repositorio.Services.WS.Unidocs.ConsultaDownloadCTe;
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using DAL = Repositorio.DAL;
using Entities = Repositorio.Entidades;
using Util = Repositorio.Util;

namespace Repositorio.Services.BrabeVio
{
    public partial class ConsultarImportarDocumento
    {
        #region Consultar Documentos Emitidos

        /// <summary>
        /// Each stage either succeeds and moves on, or logs and returns, so nothing after a failed
        /// stage runs. Success codes are 11 for the query, 13 for the result with status 3, 4 or 5,
        /// and 14 for a download.
        /// </summary>
        private void ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador(string pCnpjEmbarcador, string pDtConsulta, Entities.Repositorios.integracaoxmlemitidoterceiro_xml pIntegxmlemitxml, Repositorio.Entidades.Repositorios.filial pFilial, Repositorio.DAL.Contexto.Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                // The using block disposes the client after every exit path, including the early
                // returns.
                using (var wsConsultaDownloadCTe = new WsConsultaDownloadCTe())
                {
                    wsConsultaDownloadCTe.Url = cUrlWebServiceConsultaDownloadCTe;
                    wsConsultaDownloadCTe.Timeout = ParametroSistema.TimeOutClientWebService;

                    // The stored flag becomes a bool only when it equals 1; any other value sends
                    // false. The same expression is used for every call below.
                    string mensagem = string.Format("Tentativa 1, consumindo método 'consultaDocumento', idsesscaohbsis: {0}, cnpjembarcador: {1}, dtconsulta: {2}, somentedocumentonaoconsultado: {3}, anexarNfe: {4}.", pIntegxmlemitxml.idsessao, pCnpjEmbarcador, pDtConsulta, (pIntegxmlemitxml.somentedocumentonaoconsultadohbsis == 1 ? true : false), ParametroSistema.CTeDownLoadXML_AnexarNFe, ParametroSistema.CTeDownLoadXML_AnexarNFe);
                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                        pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);

                    respostaConsultaDocumento retornoConsultaDocumento = wsConsultaDownloadCTe.consultaDocumento(pIntegxmlemitxml.idsessao, pCnpjEmbarcador, pDtConsulta, (pIntegxmlemitxml.somentedocumentonaoconsultadohbsis == 1 ? true : false), ParametroSistema.CTeDownLoadXML_AnexarNFe, ParametroSistema.CTeDownLoadXML_AnexarNFe);
                    // Code 525 leads to one new authentication and one repeated call. The repeated
                    // result gets no second 525 check and goes through the checks below like any
                    // other code.
                    if (retornoConsultaDocumento.codigo == 525)
                    {
                        // The new id is written back onto pIntegxmlemitxml, so every later call in
                        // this method, including the downloads, uses it.
                        pIntegxmlemitxml.idsessao = BuscarIDSessao(pFilial, pIntegxmlemitxml, pTransacao, plog);
                        // An empty id means authentication failed. BuscarIDSessao has already
                        // logged why, so the method returns without logging again.
                        if (string.IsNullOrEmpty(pIntegxmlemitxml.idsessao))
                            return;

                        mensagem = string.Format("Tentativa 1, consumindo método 'consultaDocumento', idsesscaohbsis: {0}, cnpjembarcador: {1}, dtconsulta: {2}, somentedocumentonaoconsultado: {3}, anexarNfe: {4}.", pIntegxmlemitxml.idsessao, pCnpjEmbarcador, pDtConsulta, (pIntegxmlemitxml.somentedocumentonaoconsultadohbsis == 1 ? true : false), ParametroSistema.CTeDownLoadXML_AnexarNFe, ParametroSistema.CTeDownLoadXML_AnexarNFe);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                            pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);

                        retornoConsultaDocumento = wsConsultaDownloadCTe.consultaDocumento(pIntegxmlemitxml.idsessao, pCnpjEmbarcador, pDtConsulta, (pIntegxmlemitxml.somentedocumentonaoconsultadohbsis == 1 ? true : false), ParametroSistema.CTeDownLoadXML_AnexarNFe, ParametroSistema.CTeDownLoadXML_AnexarNFe);
                    }

                    // The parameter is read as seconds, and this interval is shared by both
                    // polling loops. For example, with TempoNovaTentativaRetornoConsulta = 5 and
                    // QtdTentativaRetornoConsulta = 3, each loop makes at most 3 extra calls, each
                    // after a 5 second pause, which is up to 15 seconds of blocking per loop.
                    TimeSpan tsTempoNovaTentativaRetornoConsulta = new TimeSpan(0, 0, ParametroSistema.TempoNovaTentativaRetornoConsulta);
                    // Code 12 is treated as "not ready yet" and triggers polling. Any other code
                    // skips the loop and goes straight to the check for 11.
                    if (retornoConsultaDocumento.codigo == 12)
                    {
                        for (int i = 0; i < ParametroSistema.QtdTentativaRetornoConsulta; i++)
                        {
                            System.Threading.Thread.Sleep(tsTempoNovaTentativaRetornoConsulta);

                            // Attempts are numbered from 2 because the first call before the loop
                            // counts as attempt 1.
                            mensagem = string.Format("Tentativa {0}, consumindo método 'consultaDocumento', idsesscaohbsis: {1}, cnpjembarcador: {2}, dtconsulta: {3}, somentedocumentonaoconsultado: {4}, anexarNfe: {5}.", (i + 2), pIntegxmlemitxml.idsessao, pCnpjEmbarcador, pDtConsulta, (pIntegxmlemitxml.somentedocumentonaoconsultadohbsis == 1 ? true : false), ParametroSistema.CTeDownLoadXML_AnexarNFe, ParametroSistema.CTeDownLoadXML_AnexarNFe);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                                pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);

                            retornoConsultaDocumento = wsConsultaDownloadCTe.consultaDocumento(pIntegxmlemitxml.idsessao, pCnpjEmbarcador, pDtConsulta, (pIntegxmlemitxml.somentedocumentonaoconsultadohbsis == 1 ? true : false), ParametroSistema.CTeDownLoadXML_AnexarNFe, ParametroSistema.CTeDownLoadXML_AnexarNFe);
                            // Polling stops on the first code other than 12. The loop also ends
                            // when the attempts run out, and a final 12 is then handled as an
                            // error by the check below.
                            if (retornoConsultaDocumento.codigo != 12 || retornoConsultaDocumento.codigo == 11)
                                break;
                        }
                    }

                    // Only 11 lets the flow continue. This catches 12 left over after the retries,
                    // a repeated 525, and any other code.
                    if (retornoConsultaDocumento.codigo != 11)
                    {
                        mensagem = string.Format("Ocorreu um erro ao efetuar a consulta, Erro: {0}, Mensagem: {1}.", retornoConsultaDocumento.codigo, retornoConsultaDocumento.mensagem);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                            pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);
                        return;
                    }

                    mensagem = string.Format("Tentativa 1, consumindo método 'obterResultadoConsulta', idsesscaohbsis: {0}, codigoRequisicaoConsulta: {1}.", pIntegxmlemitxml.idsessao, retornoConsultaDocumento.codigoRequisicaoConsulta);
                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                        pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);

                    // The second phase is identified only by the session id and the request code
                    // returned by consultaDocumento.
                    respostaResultadoConsulta retornoResultadoConsulta = wsConsultaDownloadCTe.obterResultadoConsulta(pIntegxmlemitxml.idsessao, retornoConsultaDocumento.codigoRequisicaoConsulta);
                    // Polling happens when the result is 12, or when it is 13 but the request
                    // status is still 1 or 2.
                    if (retornoResultadoConsulta.codigo == 12 || (retornoResultadoConsulta.codigo == 13 && (retornoResultadoConsulta.statusRequisicaoConsulta == 1 || retornoResultadoConsulta.statusRequisicaoConsulta == 2)))
                    {
                        for (int i = 0; i < ParametroSistema.QtdTentativaRetornoConsulta; i++)
                        {
                            System.Threading.Thread.Sleep(tsTempoNovaTentativaRetornoConsulta);

                            mensagem = string.Format("Tentativa {0}, consumindo método 'obterResultadoConsulta', idsesscaohbsis: {1}, codigoRequisicaoConsulta: {2}.", (i + 2), pIntegxmlemitxml.idsessao, retornoConsultaDocumento.codigoRequisicaoConsulta);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                                pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);

                            retornoResultadoConsulta = wsConsultaDownloadCTe.obterResultadoConsulta(pIntegxmlemitxml.idsessao, retornoConsultaDocumento.codigoRequisicaoConsulta);
                            // This is the only early exit. If any code other than 13 comes back,
                            // polling continues until the attempts are used up.
                            if (retornoResultadoConsulta.codigo == 13 && retornoResultadoConsulta.statusRequisicaoConsulta != 1 && retornoResultadoConsulta.statusRequisicaoConsulta != 2)
                                break;
                        }
                    }

                    // A result still not 13 after polling is logged as an error.
                    if (retornoResultadoConsulta.codigo != 13)
                    {
                        mensagem = string.Format("Ocorreu um erro ao efetuar a consulta, Erro: {0}, Mensagem: {1}.", retornoResultadoConsulta.codigo, retornoResultadoConsulta.mensagem);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                            pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);
                        return;
                    }

                    // With code 13, only statuses 3, 4 and 5 count as finished. For example,
                    // status 2 still present after the last attempt ends the method here with a
                    // warning, not an error.
                    if (retornoResultadoConsulta.codigo == 13 && (retornoResultadoConsulta.statusRequisicaoConsulta != 3 && retornoResultadoConsulta.statusRequisicaoConsulta != 4 && retornoResultadoConsulta.statusRequisicaoConsulta != 5))
                    {
                        mensagem = string.Format("Consulta não finalizada, Código: {0}, Mensagem: {1}, StatusRequisicaoConsulta: {2}.", retornoResultadoConsulta.codigo, retornoResultadoConsulta.mensagem, retornoResultadoConsulta.statusRequisicaoConsulta);
                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                            pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);
                        return;
                    }

                    // A null list ends the method with a warning. An empty list reaches the loop
                    // below, which downloads nothing and logs nothing.
                    if (retornoResultadoConsulta.codigoArquivos == null)
                    {
                        mensagem = string.Format("Consulta não retornou nenhum resultado, Codigo: {0}, Mensagem: {1}.", retornoResultadoConsulta.codigo, retornoResultadoConsulta.mensagem);
                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                                    pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);

                        return;
                    }

                    // Files are handled one at a time. A failure on one file does not stop the
                    // files after it.
                    foreach (long? codigoArquivo in retornoResultadoConsulta.codigoArquivos)
                    {
                        // The log line records the session id and the numeric file code that will
                        // be sent to the download call.
                        mensagem = string.Format("Consumindo método 'realizarDownloadArquivos', idsesscaohbsis: {0}, cnpjembarcador: {1}.", pIntegxmlemitxml.idsessao, (int)codigoArquivo.Value);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                            pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);

                        respostaDownload retornoArquivo = null;
                        // Only the download call is wrapped here, so a failure in the service call
                        // is logged and the loop moves on to the next file code.
                        try
                        {
                            retornoArquivo = wsConsultaDownloadCTe.realizarDownloadArquivos(pIntegxmlemitxml.idsessao, (int)codigoArquivo.Value);
                        }
                        catch (Exception e)
                        {
                            mensagem = string.Format("IdSessao: {0} " + Environment.NewLine + " codigoArquivoCompactado {1} ", pIntegxmlemitxml.idsessao, (int)codigoArquivo.Value);
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador.realizarDownloadArquivos", mensagem,
                            null, null, pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null, e, EventoWindowsLog, EventoWindowsFonte);
                            continue;
                        }

                        // Code 14 marks a successful download. Any other code logs an error for
                        // that file and skips it.
                        if (retornoArquivo.codigo != 14)
                        {
                            mensagem = string.Format("Ocorreu um erro ao efetuar o download, Erro: {0}, Mensagem: {1}.", retornoArquivo.codigo, retornoArquivo.mensagem);
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", mensagem, null, null,
                                pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);
                        }
                        else
                        {
                            // ImportarArquivo catches its own exceptions, so a bad archive does
                            // not end this loop.
                            ImportarArquivo(pIntegxmlemitxml, retornoArquivo, pTransacao, plog);
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                // Every exception that escapes the steps above is logged with the Windows event
                // log settings and swallowed, so the caller always returns normally.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDocumentoEletronicoEmitidoZALVETRA_Embarcador", null, null, null,
                    pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null, exc, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Authenticates with the branch's CNPJ and the password stored on the integration record,
        /// then saves the session id and returns it. An empty string means failure.
        /// </summary>
        private string BuscarIDSessao(Repositorio.Entidades.Repositorios.filial filial, Entities.Repositorios.integracaoxmlemitidoterceiro_xml pIntegxmlemitxml, Repositorio.DAL.Contexto.Transacao pTransacao, LogIncluir plog)
        {
            Entities.Repositorios.integracaoxmlemitidoterceiro_xml pConfigUnidocs = new Entities.Repositorios.integracaoxmlemitidoterceiro_xml();
            using (var wsAutenticacao = new WsAutenticacao())
            {
                wsAutenticacao.Url = cUrlWebServiceAutenticacao;
                wsAutenticacao.Timeout = ParametroSistema.TimeOutClientWebService;

                using (DAL.Repositorios.integracaoxmlemitidoterceiro_xmlRepositorio repIntegXmlEmitXml = new DAL.Repositorios.integracaoxmlemitidoterceiro_xmlRepositorio(pTransacao.getContext()))
                {
                    // The record is reloaded by id through the transaction's context, so the
                    // password comes from the stored row, not from the object the caller passed
                    // in.
                    pConfigUnidocs = repIntegXmlEmitXml.Find(pIntegxmlemitxml.id);
                    // The password is replaced by a fixed mask in the log text and is never
                    // logged.
                    string mensagem = string.Format("Consumindo método 'autenticar', cnpj: {0}, senha: {1}.", filial.cnpj, "******");
                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".BuscarIDSessao", mensagem, null, null,
                        pConfigUnidocs.grupo, pConfigUnidocs.empresa, pConfigUnidocs.filial, null, null, null, null, null, null, null, pConfigUnidocs != null ? (long?)pConfigUnidocs.id : null);

                    respostaAutenticacao retorno = wsAutenticacao.autenticar(filial.cnpj, pConfigUnidocs.senha);
                    // Only code 10 counts as a successful authentication.
                    if (retorno.codigo != 10)
                    {
                        mensagem = string.Format("Ocorreu um erro ao tentar autenticar a sessão, Erro: {0}, Mensagem: {1}.", retorno.codigo, retorno.mensagem);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".BuscarIDSessao", mensagem, null, null,
                            pConfigUnidocs.grupo, pConfigUnidocs.empresa, pConfigUnidocs.filial, null, null, null, null, null, null, null, pConfigUnidocs != null ? (long?)pConfigUnidocs.id : null);

                        // On failure the stored session id is cleared to an empty string, which
                        // the caller reads as "stop".
                        pConfigUnidocs.idsessao = "";
                    }
                    else
                    {
                        pConfigUnidocs.idsessao = retorno.idSessao;
                    }

                    // Only the idsessao column is marked for update, and it is saved on both the
                    // success and failure paths.
                    repIntegXmlEmitXml.Atualizar(pConfigUnidocs, "idsessao");
                    repIntegXmlEmitXml.SaveAll();
                }
            }

            return pConfigUnidocs.idsessao;
        }

        /// <summary>
        /// Imports one downloaded archive. The archive arrives as base64 text in conteudoArquivo
        /// and holds a zip of XML documents.
        /// </summary>
        private void ImportarArquivo(Entities.Repositorios.integracaoxmlemitidoterceiro_xml pIntegxmlemitxml, respostaDownload arquivo, Repositorio.DAL.Contexto.Transacao pTransacao, LogIncluir plog)
        {
            // The culture only affects the timestamp used in the temporary folder name.
            CultureInfo culture = new CultureInfo("pt-BR");
            // Only archive statuses 3 and 4 are processed. Every other status falls to the warning
            // at the end, and nothing is written to disk.
            if (arquivo.statusArquivoCompactado == 3 || arquivo.statusArquivoCompactado == 4)
            {
                string xmlFileName = "Arquivo.zip";
                // The folder sits under the application's base directory. For record id 42 it is
                // TEMP/42_ followed by a 14-digit timestamp with one-second resolution, so two
                // imports for the same record in the same second share the same folder.
                string xmlPath = AppDomain.CurrentDomain.BaseDirectory + "TEMP" + Path.DirectorySeparatorChar + pIntegxmlemitxml.id + "_" + DateTime.Now.ToString("yyyyMMddHHmmss", culture);

                try
                {
                    // Text that is not valid base64 makes Convert.FromBase64String throw
                    // FormatException. The catch below logs it, and nothing has been written to
                    // disk at that point.
                    byte[] filex = Convert.FromBase64String(arquivo.conteudoArquivo);

                    Util.Arquivo.CreateFolder(xmlPath);
                    // Deleting first clears a zip left in the folder by an earlier import that ran
                    // in the same second.
                    Util.Arquivo.ExcluirArquivo(Path.Combine(xmlPath, xmlFileName));
                    File.WriteAllBytes(Path.Combine(xmlPath, xmlFileName), filex);

                    // The zip is extracted into the same folder it sits in. The "*.xml" filter
                    // below keeps the zip itself out of the import.
                    Util.Arquivo.DescompactarZip(Path.Combine(xmlPath, xmlFileName), xmlPath);
                    // GetFiles without a SearchOption searches only the top level, so XML files
                    // placed in subfolders by the extraction are not imported.
                    foreach (string arquivoXml in Directory.GetFiles(xmlPath, "*.xml"))
                    {
                        XmlDocument obj = new XmlDocument();
                        obj.Load(arquivoXml);

                        // Each document is passed with the record's group, company and branch, its
                        // file path, the fixed value 10 and null for the remaining arguments.
                        IncluirXmlDocumentoEletronico(pTransacao, plog, pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, obj, arquivoXml, 10, null, null, null, null, null);
                    }
                }
                catch (Exception exc)
                {
                    // An exception from any step, such as a malformed XML, ends this archive's
                    // import. XML files not yet processed in the folder are skipped, and the error
                    // is logged.
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivo", null, null, null,
                        pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null, exc, EventoWindowsLog, EventoWindowsFonte);
                }
                finally
                {
                    try
                    {
                        // Cleanup runs after both success and failure, and it runs only when the
                        // folder was actually created.
                        if (Directory.Exists(xmlPath))
                        {
                            foreach (string arquivoxml in Directory.GetFiles(xmlPath, "*.*"))
                            {
                                Util.Arquivo.ExcluirArquivo(arquivoxml);
                            }
                            // Directory.Delete without the recursive flag needs the folder to be
                            // empty. Subfolders left by the extraction make it throw, and the
                            // catch below logs that.
                            Directory.Delete(xmlPath);
                        }
                    }
                    catch (Exception exc)
                    {
                        // A cleanup failure is logged and not rethrown, so the caller's loop over
                        // files continues.
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivo", null, null, null,
                            pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null, exc, EventoWindowsLog, EventoWindowsFonte);
                    }
                }
            }
            else
            {
                // The warning records the status that was received. No file is created for this
                // archive.
                string mensagem = string.Format("Arquivo não está disponível para download, StatusArquivoCompactado: {0}.", arquivo.statusArquivoCompactado);
                plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ImportarArquivo", mensagem, mensagem, null, null,
                    pIntegxmlemitxml.grupo, pIntegxmlemitxml.empresa, pIntegxmlemitxml.filial, null, null, null, null, null, null, pIntegxmlemitxml != null ? (long?)pIntegxmlemitxml.id : null);
            }
        }

        #endregion Consultar Documentos Emitidos
    }
}
