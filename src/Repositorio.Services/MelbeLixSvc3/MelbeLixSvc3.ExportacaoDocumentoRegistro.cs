/*
 * Records the outcome of one scheduled document-export run inside a single transaction. First it
 * creates the outgoing-delivery row, filled in for the configured destination (e-mail, directory,
 * FTP, FTPS or web service). Then it adds the rows that point to that row's id: web-service
 * parameters, the generated file's binary content and the run's status row with its parameters.
 * Every repository is built on the same transaction context, so a failure at any step rolls back
 * all of them; the error is logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using System.IO;
using System.Transactions;
using System.Data;
using Newtonsoft.Json.Linq;

using DrateVio.Helpers;
using Repositorio.Util;
using Repositorio.Entidades.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.DAL;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.MelbeLixSvc3
{
    public partial class MelbeLixSvc3
    {
        #region ExportacaoDocumento

        #region métodos auxiliares

        /// <summary>
        /// Persists the delivery request and run status for one schedule entry (pRegistro) using
        /// the file produced for it (pArquivoGerado). pTransacao must not have begun yet, since
        /// Begin is called here, and it ends committed or rolled back. Errors never leave this
        /// method; they only reach plog.
        /// </summary>
        private void ProcessarExportacaoDocumentoRegistro(Transacao pTransacao, LogIncluir plog, fnc_exportacaodocumento_retornar_horarioexecucao pRegistro, retGerarArquivo pArquivoGerado)
        {
            // Declared outside the repository block because later regions use its id as the
            // foreign key for parameters, binary content and the status row.
            exportacaoarquivo exportArq;
            try
            {
                // Begin must come before any repository is created, so that every insert and
                // update below shares one unit of work and Commit or Rollback covers all of them.
                pTransacao.Begin();

                #region exportacaoarquivo

                exportArq = new exportacaoarquivo();
                using (exportacaoarquivoRepositorio exportacaoarquivoRep = new exportacaoarquivoRepositorio(pTransacao.getContext()))
                {
                    // The id is taken from the sequence up front rather than after saving, so the
                    // child rows created further down can reference it directly.
                    exportArq.id = exportacaoarquivoRep.Sequence("exportacaoarquivo", "arquivo");
                    exportArq.grupo = pRegistro.grupo;
                    exportArq.empresa = pRegistro.empresa;
                    exportArq.filial = pRegistro.filial;
                    exportArq.unidade = pRegistro.unidade;
                    exportArq.usuarioinclusao = pRegistro.usuarioinclusao;
                    exportArq.descricao = pRegistro.descricao;
                    // Default state for a new delivery row: not blocked and not yet sent. The
                    // web-service client type defaults to not applicable and is overwritten only
                    // in the web-service branch.
                    exportArq.bloqueado = (int)enuStatus.Inativo;
                    exportArq.envioarquivook = (int)enuSituacaoSimNao.Nao;
                    exportArq.dtinc = DateTime.Now;
                    exportArq.wstipoclient = (int)enuWSTipoClient.NaoAplicavel;

                    // Each destination branch fills only the columns it uses and sets tipoenvio to
                    // match. Columns belonging to other destinations are left unset.
                    if (pRegistro.tipodestino == (int)enuTipoDestino.Email)
                    {
                        string emailassunto = pRegistro.emailassunto;
                        string emailtexto = pRegistro.emailtexto;

                        // Placeholders are replaced only when a file was generated.
                        // trataNomeArquivo runs first with the execution time. Then {NOMEARQUIVO}
                        // is replaced, ignoring case, by the file name without its extension, e.g.
                        // "vendas_0101.csv" becomes "vendas_0101".
                        if (pArquivoGerado != null)
                        {
                            emailassunto = trataNomeArquivo(pRegistro, emailassunto, pRegistro.datahoraexecucao);
                            emailassunto = Regex.Replace(emailassunto, "{NOMEARQUIVO}", System.IO.Path.GetFileNameWithoutExtension(pArquivoGerado.nomearquivo), RegexOptions.IgnoreCase);
                            emailtexto = trataNomeArquivo(pRegistro, emailtexto, pRegistro.datahoraexecucao);
                            emailtexto = Regex.Replace(emailtexto, "{NOMEARQUIVO}", System.IO.Path.GetFileNameWithoutExtension(pArquivoGerado.nomearquivo), RegexOptions.IgnoreCase);
                        }
                        
                        // In link mode, only report outputs get a link. For other output types the
                        // e-mail text keeps any {URL} placeholder unchanged.
                        if (pRegistro.emailmodoenvioanexo == (int)enuEmailModoEnvioAnexo.Link)
                        {
                            string emailLinkArquivo = "";
                            if (pRegistro.tipoexportacao == (int)enuExportacaoDocumentoTipoSaida.Relatorio)
                            {
                                emailLinkArquivo = pArquivoGerado.linkarquivo;
                                
                                // When the system URL parameter is set, the link is sent to the
                                // encryption service. Otherwise the raw file link is used as is.
                                if (!string.IsNullOrEmpty(ParametroSistema.DratevioI_Url))
                                {
                                    string url = ParametroSistema.DratevioI_Url;
                                    if (url.Substring(url.Length - 1, 1) != "/")
                                        url += "/";
                                    if (!url.Contains("/web"))
                                        url += "web/";
                                    url += @"services/cryptoprovider.svc/rest/";
                                    RestCliente restClient1;
                                    RestRetorno Retorno1;
                                    // Calls the EncryptUrl resource with POST. The body is built
                                    // by string concatenation around the raw link, so the link
                                    // text goes into the body exactly as it is.
                                    restClient1 = new RestCliente(url, HttpVerb.POST, @"application/json", @"EncryptUrl")
                                    {
                                        postDados = @"{url:" + emailLinkArquivo + @"} "
                                    };
                                    Retorno1 = restClient1.MakeRequest(false);
                                    // Only on success is the link replaced by the response's
                                    // absoluteUrl. On any other outcome the unencrypted link from
                                    // the generated file remains.
                                    if (Retorno1.situacao == SituacaoRetorno.Success)
                                    {
                                        emailLinkArquivo = (string) JObject.Parse(Retorno1.descricaoRetorno)["absoluteUrl"];
                                    }
                                }
                                // {URL} is replaced, ignoring case, with whichever link was
                                // obtained above, either encrypted or raw.
                                emailtexto = Regex.Replace(emailtexto, "{URL}", emailLinkArquivo, RegexOptions.IgnoreCase);
                            }
                        }
                        // E-mail deliveries are always sent as HTML with no copy or blind-copy
                        // recipients, and with the URL-attachment flag off.
                        exportArq.tipoenvio = (int)enuTipoEnvio.Envio;
                        exportArq.emaildestinatario = pRegistro.emaildestinatario;
                        exportArq.emailretorno = pRegistro.emailretorno;
                        exportArq.emailassunto = emailassunto;
                        exportArq.emailconteudo = emailtexto;
                        exportArq.emailtipo = (int)enuEmailTipo.Html;
                        exportArq.emailcopiaoculta = null;
                        exportArq.emailcopia = null;
                        exportArq.emailenviaurlanexo = (int)enuSituacaoSimNao.Nao;
                    }
                    else if (pRegistro.tipodestino == (int)enuTipoDestino.Diretorio)
                    {
                        // Directory deliveries only need the target folder. No file name or
                        // credentials are stored on this row.
                        exportArq.tipoenvio = (int)enuTipoEnvio.Exportacao;
                        exportArq.diretorioexportacao = pRegistro.diretoriodestino;
                    }
                    else if (pRegistro.tipodestino == (int)enuTipoDestino.FTPServidor)
                    {
                        // The FTP and FTPS branches copy the same connection fields; they differ
                        // only in the tipoenvio value.
                        exportArq.tipoenvio = (int)enuTipoEnvio.EnvioFTP;
                        exportArq.ftpservidor = pRegistro.ftpservidor;
                        exportArq.ftpcaminhopasta = pRegistro.ftpcaminhopasta;
                        exportArq.ftpporta = pRegistro.ftpporta;
                        exportArq.ftptipoconexao = pRegistro.ftptipoconexao;
                        exportArq.ftpusuario = pRegistro.ftpusuario;
                        exportArq.ftpsenha = pRegistro.ftpsenha;
                    }
                    else if (pRegistro.tipodestino == (int)enuTipoDestino.FTPSServidor)
                    {
                        exportArq.tipoenvio = (int)enuTipoEnvio.EnvioFTPS;
                        exportArq.ftpservidor = pRegistro.ftpservidor;
                        exportArq.ftpcaminhopasta = pRegistro.ftpcaminhopasta;
                        exportArq.ftpporta = pRegistro.ftpporta;
                        exportArq.ftptipoconexao = pRegistro.ftptipoconexao;
                        exportArq.ftpusuario = pRegistro.ftpusuario;
                        exportArq.ftpsenha = pRegistro.ftpsenha;
                    }
                    else if (pRegistro.tipodestino == (int)enuTipoDestino.WebService)
                    {
                        exportArq.tipoenvio = (int)enuTipoEnvio.EnvioWebService;
                        exportArq.wsurlenvio = pRegistro.wsurlenvio;
                        exportArq.wsresourseenvio = pRegistro.wsresourseenvio;
                        exportArq.wsusuario = pRegistro.wsusuario;
                        exportArq.wssenha = pRegistro.wssenha;
                        exportArq.wsidarquivobinariocertificado = pRegistro.wsidarquivobinariocertificado;
                        exportArq.wssenhacertificado = pRegistro.wssenhacertificado;
                        exportArq.wscodigoidentificadorcertificado = pRegistro.wscodigoidentificadorcertificado;
                        // Null settings fall back to POST, JSON request and response content,
                        // HttpClient and no authentication. This keeps these web-service columns
                        // non-null.
                        exportArq.wsmetodoenvio = pRegistro.wsmetodoenvio ?? (int)enuWSMetodoEnvio.POST;
                        exportArq.wstipoconteudo = pRegistro.wstipoconteudo ?? (int)enuWSTipoConteudo.JSon;
                        exportArq.wstipoconteudoretorno = pRegistro.wstipoconteudoretorno ?? (int)enuWSTipoConteudo.JSon;
                        exportArq.wstipoclient = pRegistro.wstipoclient ?? (int)enuWSTipoClient.HttpClient;
                        exportArq.wstipoautenticacao = pRegistro.wstipoautenticacao ?? (int)enuWSTipoAutenticacao.None;
                    }
                    else
                    {
                        // Any other destination, including null (printed as 0), aborts the run.
                        // The catch below rolls back the transaction and logs the message.
                        throw new Exception(string.Format("Processo Abortado! Tipo de destino {0} não homologado.", pRegistro.tipodestino ?? 0));
                    }

                    // Saving here writes the delivery row within the open transaction before the
                    // rows that reference its id are added.
                    exportacaoarquivoRep.Adicionar(exportArq);
                    exportacaoarquivoRep.SaveAll();
                }

                // Only web-service destinations carry request parameters. They are loaded by
                // destination id, and ToList fills the list before the repository is disposed.
                if (pRegistro.tipodestino == (int)enuTipoDestino.WebService)
                {
                    List<exportacaodocumento_destino_parametro> lstExportDocDestParam = null;
                    using (exportacaodocumento_destino_parametroRepositorio exportacaodocdestparamRep = new exportacaodocumento_destino_parametroRepositorio(pTransacao.getContext()))
                    {
                        lstExportDocDestParam = exportacaodocdestparamRep.Get(x => x.idexportacaodocumentodestino == pRegistro.idexportacaodocumentodestino).ToList();
                    }
                    if (lstExportDocDestParam.Count > 0)
                    {
                        string sNomeArquivo = null;
                        if (pArquivoGerado != null)
                        {
                            sNomeArquivo = pArquivoGerado.nomearquivo;
                        }
                        using (exportacaoarquivo_parametroRepositorio exportArqParamRep = new exportacaoarquivo_parametroRepositorio(pTransacao.getContext()))
                        {
                            // Iterating by id keeps the parameters in configuration order. Each
                            // one is built by atribuiValor from the schedule's identifiers and
                            // sequences, the file name and the lot sequence. A null client
                            // sequence or file sequence is passed as 0. A null grupo, empresa,
                            // filial, unidade or tipoexportacao makes .Value throw, which rolls
                            // back the whole run.
                            foreach (exportacaodocumento_destino_parametro exportDocDestParam in lstExportDocDestParam.OrderBy(x => x.id))
                            {
                                var exportArqParam = atribuiValor(pRegistro.grupo.Value, pRegistro.empresa.Value, pRegistro.filial.Value, pRegistro.unidade.Value
                                                                , (pRegistro.sequenciacliente != null ? pRegistro.sequenciacliente.Value : 0)
                                                                , (pRegistro.sequenciaarquivo != null ? (int)pRegistro.sequenciaarquivo.Value : 0), pRegistro.sequenciainicialcliente, pRegistro.cnpjcpfcodigo
                                                                , exportDocDestParam.nomeparametro, exportDocDestParam.valorparametro
                                                                , sNomeArquivo, exportDocDestParam.tipoparametro, exportDocDestParam.tipodata, exportDocDestParam.quantidadedias, exportDocDestParam.mascaradata
                                                                , (pArquivoGerado != null ? pArquivoGerado.sequenciaEdiLote : null), pRegistro.datahoraexecucao
                                                                , pRegistro.tipoexportacao.Value);
                                // Links the computed parameter to the new delivery row and tags it
                                // with how it is to be sent (tipoparametroenvio).
                                exportArqParam.idexportacaoarquivo = exportArq.id;
                                exportArqParam.tipo = exportDocDestParam.tipoparametroenvio;
                                exportArqParamRep.Adicionar(exportArqParam);
                                exportArqParamRep.SaveAll();
                            }
                        }
                    }
                }

                if (pArquivoGerado != null)
                {
                    // The file content is stored for every combination except a report delivered
                    // by link. In that case the e-mail carries the URL, and no binary copy is
                    // attached to the delivery row.
                    if (!(pRegistro.emailmodoenvioanexo == (int)enuEmailModoEnvioAnexo.Link && pRegistro.tipoexportacao == (int)enuExportacaoDocumentoTipoSaida.Relatorio))
                    {
                        using (exportacaoarquivo_arquivobinarioRepositorio exportArqArquivoBinarioRep = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                        {
                            var exportArqArquivoBinario = new exportacaoarquivo_arquivobinario();
                            exportArqArquivoBinario.idexportacaoarquivo = exportArq.id;
                            exportArqArquivoBinario.nomearquivo = pArquivoGerado.nomearquivo;
                            exportArqArquivoBinario.conteudoarquivo = pArquivoGerado.conteudoarquivo;
                            exportArqArquivoBinario.situacao = (int)enuStatus.Ativo;
                            // The content goes into the database as active data-type storage, with
                            // the name, extension and size taken from the generated file.
                            exportArqArquivoBinario.tipoarmazenamento = (int)enuTipoArmazenamentoArquivo.BancoDados;
                            exportArqArquivoBinario.tipoarquivo = (int)enuTipoArquivo.Dados;
                            exportArqArquivoBinario.extensao = pArquivoGerado.extensao;
                            exportArqArquivoBinario.tamanho = pArquivoGerado.tamanho;
                            exportArqArquivoBinario.dtinc = DateTime.Now;

                            exportArqArquivoBinarioRep.Adicionar(exportArqArquivoBinario);
                            exportArqArquivoBinarioRep.SaveAll();
                        }
                    }
                }
                #endregion exportacaoarquivo

                #region exportacaodocumento_destino_horario_status
                // The status row records the run's outcome for the destination and schedule pair.
                // The regenerate flag decides whether an existing row is updated or a new one is
                // inserted.
                exportacaodocumento_destino_horario_status exportDocDestHorStatus = new exportacaodocumento_destino_horario_status();
                using (exportacaodocumento_destino_horario_statusRepositorio exportDocDestHorStatusRep = new exportacaodocumento_destino_horario_statusRepositorio(pTransacao.getContext()))
                {
                    // On regeneration the existing status row is loaded by its id, and only the
                    // listed columns are updated. The error message is cleared and regerar is
                    // reset to Nao, so the row is not picked up for regeneration again.
                    // idexportacaoarquivo is not in the list, so the row keeps its earlier
                    // delivery id.
                    if (pRegistro.regerar == (int)enuSituacaoSimNao.Sim)
                    {
                        exportDocDestHorStatus = exportDocDestHorStatusRep.Find(pRegistro.idexportacaodocumentodestinohorariostatus);
                        exportDocDestHorStatus.nomearquivo = pArquivoGerado.nomearquivo;
                        exportDocDestHorStatus.idrelatorio = pRegistro.idrelatorio;
                        exportDocDestHorStatus.idrelatorioupload = pRegistro.idrelatorioupload;
                        exportDocDestHorStatus.urllatromi = pArquivoGerado.linkarquivo;
                        exportDocDestHorStatus.grupoloteexportacaoedi = pArquivoGerado.grupoEdiLote;
                        exportDocDestHorStatus.empresaloteexportacaoedi = pArquivoGerado.empresaEdiLote;
                        exportDocDestHorStatus.idloteexportacaoedi = pArquivoGerado.sequenciaEdiLote;
                        exportDocDestHorStatus.regerar = (int)enuSituacaoSimNao.Nao;
                        exportDocDestHorStatus.situacaoarquivo = (int)enuSituacaoExportacaoDocumentoDestinoHorarioStatus.ExecucaoOK;
                        exportDocDestHorStatus.visualizado = (int)enuSituacaoSimNao.Sim;
                        exportDocDestHorStatus.mensagemerro = null;
                        exportDocDestHorStatus.dtalt = DateTime.Now;
                     exportDocDestHorStatusRep.Atualizar(exportDocDestHorStatus, new string[] { "nomearquivo", "idrelatorio", "idrelatorioupload", "urllatromi", "grupoloteexportacaoedi", "empresaloteexportacaoedi", "idloteexportacaoedi", "situacaoarquivo", "regerar", "visualizado", "mensagemerro", "dtalt" });

                    }
                    else
                    {
                        // A first run gets a fresh id from the sequence and links to the schedule,
                        // the destination and the delivery row just created. Its status is set to
                        // executed OK and not pending regeneration.
                        exportDocDestHorStatus.id = exportDocDestHorStatusRep.Sequence("exportacaodocumento_destino_horario_status", "public");
                        exportDocDestHorStatus.idexportacaodocumentodestino = pRegistro.idexportacaodocumentodestino.Value;
                        exportDocDestHorStatus.idexportacaodocumentohorario = pRegistro.idexportacaodocumentohorario.Value;
                        exportDocDestHorStatus.idexportacaoarquivo = exportArq.id;
                        exportDocDestHorStatus.dthoraexecucao = pRegistro.datahoraexecucao;
                        if (pArquivoGerado != null)
                        {
                        exportDocDestHorStatus.nomearquivo = pArquivoGerado.nomearquivo;
                        }
                        exportDocDestHorStatus.idrelatorio = pRegistro.idrelatorio;
                        exportDocDestHorStatus.idrelatorioupload = pRegistro.idrelatorioupload;
                        exportDocDestHorStatus.urllatromi = pArquivoGerado.linkarquivo;
                        exportDocDestHorStatus.dtinc = DateTime.Now;
                        if (pArquivoGerado != null)
                        {
                            exportDocDestHorStatus.grupoloteexportacaoedi = pArquivoGerado.grupoEdiLote;
                            exportDocDestHorStatus.empresaloteexportacaoedi = pArquivoGerado.empresaEdiLote;
                            exportDocDestHorStatus.idloteexportacaoedi = pArquivoGerado.sequenciaEdiLote;
                        }
                        exportDocDestHorStatus.situacaoarquivo = (int)enuSituacaoExportacaoDocumentoDestinoHorarioStatus.ExecucaoOK;
                        exportDocDestHorStatus.regerar = (int)enuSituacaoSimNao.Nao;
                        exportDocDestHorStatus.visualizado = (int)enuSituacaoSimNao.Sim;

                        exportDocDestHorStatusRep.Adicionar(exportDocDestHorStatus);
                    }
                    // One save covers both the update branch and the insert branch.
                    exportDocDestHorStatusRep.SaveAll();
                }
                using (exportacaodocumento_destino_horario_status_parametroRepositorio exportDocDestHorStatusParamRep = new exportacaodocumento_destino_horario_status_parametroRepositorio(pTransacao.getContext()))
                {
                    if (pRegistro.regerar == (int)enuSituacaoSimNao.Sim)
                    {
                        // Before re-inserting, the run's previous parameter rows are deleted and
                        // saved. This way, after a regeneration the status holds only the latest
                        // run's parameters, with no duplicates.
                        exportDocDestHorStatusParamRep.Excluir(x => x.idexportdocdesthorstat == exportDocDestHorStatus.id);
                        exportDocDestHorStatusParamRep.SaveAll();
                    }
                    if (pArquivoGerado.lstParametros != null)
                    {
                        // Each parameter from the generated file is copied, by name and value,
                        // into a new row tied to the status id. A null list adds nothing.
                        foreach (exportacaodocumento_destino_horario_status_parametro regParam in pArquivoGerado.lstParametros)
                        {
                            var exportDocDestHorStatusParam = new exportacaodocumento_destino_horario_status_parametro();
                            exportDocDestHorStatusParam.idexportdocdesthorstat = exportDocDestHorStatus.id;
                            exportDocDestHorStatusParam.nome = regParam.nome;
                            exportDocDestHorStatusParam.valor = regParam.valor;

                            exportDocDestHorStatusParamRep.Adicionar(exportDocDestHorStatusParam);
                            exportDocDestHorStatusParamRep.SaveAll();
                        }
                    }
                }
                #endregion exportacaodocumento_destino_horario_status

                // Commit happens only after every insert, update and delete above has succeeded.
                pTransacao.Commit();
            }
            catch (Exception ex)
            {
                // Any exception undoes all work in this run, including the delivery row and its
                // id's children, and is then swallowed. Callers learn of the failure only through
                // the log.
                pTransacao.Rollback();
                // The log entry is tagged with this instance's name plus the method name, and
                // passes the exception and the configured Windows event log and source.
                plog.GravarLog(enuTipoLog.TRATARERRO, this.ToString() + ".ProcessarExportacaoDocumentoRegistro", null, null, null, null, null, null, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
            }
        }
        #endregion
        #endregion
    }
}
