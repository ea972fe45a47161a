/*
 * Sends export records by e-mail and by FTP for this partial class, reporting each outcome without
 * letting exceptions escape. ProcessarEnviarEmail checks the recipient and the unit's SMTP
 * settings, collects the export's pending files as attachments, connects and logs in through Smtp,
 * sends, and returns a retProcessarRegistro holding the error flag and message. GetSslProtocols
 * combines the SSL protocol rows saved for a unit into one SslProtocols flag value, the type
 * ProcessarEnviarEmail takes as its protocol parameter. ProcessarExportacaoFTP groups records by
 * FTP account, sends each through ProcessarEnviarFTP with one helper per account, then stores the
 * record's status, send date and attempt count and starts child processing. Successful e-mails add
 * to the shared counter qtdEmailsEnviadosHora.
 */
using Repositorio.DAL;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using Repositorio.Util.Mail;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Text;
using System.Web.Services;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.MelbeLixSvc3
{
    public partial class MelbeLixSvc3
    {
        /// <summary>
        /// Processar o envio automatico de Arquivos em produto no formato E-Mail
        /// </summary>
        private retProcessarRegistro ProcessarEnviarEmail(Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog, fnc_exportacaoarquivo_buscaregistro_tipoenvio pRegistro, unidade pUnidade, SslProtocols pSslProtocols, Stream pLogoTipo)
        {
            // The result starts with default values; each early exit sets erro to true with a
            // message and returns it, so the caller learns of failures from the result rather than
            // from an exception.
            retProcessarRegistro retorno = new retProcessarRegistro();
            try
            {
                // Checks run in a fixed order (recipient, unit, account name, password, server,
                // port) and only the first failing one is reported.
                if (string.IsNullOrEmpty(pRegistro.emaildestinatario))
                {
                    retorno.erro = true;
                    retorno.mensagem = "Processo Abortado! E-mail de destino não definido.";
                    return retorno;
                }

                // This must come before the checks below, which read fields of pUnidade and would
                // throw on a null unit.
                if (pUnidade == null)
                {
                    retorno.erro = true;
                    // The unit key is taken from the record because pUnidade is null here; a
                    // record with grupo 1, empresa 2, filial 3 and unidade 4 reports "GEFU:
                    // 1.2.3.4.".
                    retorno.mensagem = string.Format("Processo Abortado! Não foi possivel encontrar o cadastro da unidade, GEFU: {0}.{1}.{2}.{3}.", pRegistro.grupo, pRegistro.empresa, pRegistro.filial, pRegistro.unidade);
                    return retorno;
                }

                if (string.IsNullOrEmpty(pUnidade.nomecontaemail))
                {
                    retorno.erro = true;
                    retorno.mensagem = string.Format("Processo Abortado! E-mail conta de envio não informado no cadastro da unidade, GEFU: {0}.{1}.{2}.{3}.", pRegistro.grupo, pRegistro.empresa, pRegistro.filial, pRegistro.unidade);
                    return retorno;
                }

                if (string.IsNullOrEmpty(pUnidade.senhacontaemail))
                {
                    retorno.erro = true;
                    retorno.mensagem = string.Format("Processo Abortado! Senha conta de envio não informado no cadastro da unidade, GEFU: {0}.{1}.{2}.{3}.", pRegistro.grupo, pRegistro.empresa, pRegistro.filial, pRegistro.unidade);
                    return retorno;
                }

                if (string.IsNullOrEmpty(pUnidade.servidorsmtp))
                {
                    retorno.erro = true;
                    retorno.mensagem = string.Format("Processo Abortado! Servidor e-mail SMP não informado no cadastro da unidade, GEFU: {0}.{1}.{2}.{3}.", pRegistro.grupo, pRegistro.empresa, pRegistro.filial, pRegistro.unidade);
                    return retorno;
                }

                // The port is nullable, and a null port stops the send here before connect is ever
                // called.
                if (pUnidade.servidorsmtpporta == null)
                {
                    retorno.erro = true;
                    retorno.mensagem = string.Format("Processo Abortado! Servidor e-mail SMP não informado no cadastro da unidade, GEFU: {0}.{1}.{2}.{3}.", pRegistro.grupo, pRegistro.empresa, pRegistro.filial, pRegistro.unidade);
                    return retorno;
                }

                // The log entry is tied to pRegistro.id and is written before any attachment is
                // loaded, so it exists even if loading fails later.
                ExportacaoArquivoIncluirLog(pTransacao,
                                            plog,
                                            pRegistro.id,
                                            string.Format("Exportando Arquivo Via Email {0} - Assunto {1}", pRegistro.emaildestinatario, pRegistro.emailassunto));

                // Attachments are keyed by file name; Add throws on a repeated name, and the outer
                // catch then turns the whole send into an error.
                Dictionary<string, byte[]> anexos = new Dictionary<string, byte[]>();


                // Files are attached only when emailenviaurlanexo is 2; with any other value the
                // message goes out with an empty attachment set.
                if (pRegistro.emailenviaurlanexo == 2)
                {
                    ExportacaoArquivoIncluirLog(pTransacao,
                                            plog,
                                            pRegistro.id,
                                            "Buscando Arquivo pendente de envio");

                    using (exportacaoarquivo_arquivobinarioRepositorio rep = new exportacaoarquivo_arquivobinarioRepositorio(pTransacao.getContext()))
                    {
                        // Only files of this export with situacao 1, 3 or 4 and tipoarquivo 1 are
                        // taken, and ToList loads them all before the loop body opens another
                        // repository on the same context.
                        foreach (exportacaoarquivo_arquivobinario arq in rep.Get(x => x.idexportacaoarquivo == pRegistro.id
                                                                                      && (new List<int>() { 1, 3, 4 }).Contains(x.situacao)
                                                                                      && x.tipoarquivo == 1).ToList())
                        {
                            byte[] conteudoarquivo = null;
                            string nomearquivo = null;
                            string extensao = null;

                            // With tipoarmazenamento 1 the content lives in a separate
                            // arquivobinario row looked up by idarquivobinario; any other value
                            // reads content, name and extension from the row itself.
                            if (arq.tipoarmazenamento == 1)
                            {
                                using (arquivobinarioRepositorio repArqBin = new arquivobinarioRepositorio(pTransacao.getContext()))
                                {
                                    arquivobinario arqBin = repArqBin.Find(arq.idarquivobinario);

                                    // A missing arquivobinario row leaves the content null, which
                                    // the check below handles.
                                    if (arqBin != null)
                                    {
                                        conteudoarquivo = arqBin.conteudoarquivo;
                                        nomearquivo = arqBin.nomearquivo;
                                        extensao = arqBin.extensao;
                                    }
                                }
                            }
                            else
                            {
                                conteudoarquivo = arq.conteudoarquivo;
                                nomearquivo = arq.nomearquivo;
                                extensao = arq.extensao;
                            }

                            // A file without content aborts the whole send only when
                            // obrigatorioanexoemail is 1; otherwise it is skipped and the loop
                            // moves on to the next file.
                            if (conteudoarquivo == null)
                            {
                                if (pRegistro.obrigatorioanexoemail == 1)
                                {
                                    retorno.erro = true;


                                    // The message names the binary id when one was set, and
                                    // otherwise the id of the export file row.
                                    if (arq.idarquivobinario != null)
                                    {
                                        retorno.mensagem = string.Format("Processo Abortado! Arquivo binário de id {0} não encontrado.", arq.idarquivobinario);
                                    }
                                    else
                                    {
                                        retorno.mensagem = string.Format("Processo Abortado! Não foi possível obter o arquivo de id {0}.", arq.id);
                                    }
                                    return retorno;
                                }
                            }
                            else
                            {
                                // The name is the base name of nomearquivo plus the extension with
                                // its dots removed, so "relatorio.txt" with extensao ".csv"
                                // becomes "relatorio.csv"; a null extensao throws here and ends in
                                // the outer catch.
                                var nome = string.Format("{0}.{1}", Path.GetFileNameWithoutExtension(nomearquivo), extensao.Replace(".", ""));
                                anexos.Add(nome, conteudoarquivo);
                                ExportacaoArquivoIncluirLog(pTransacao,
                                            plog,
                                            pRegistro.id,
                                            string.Format("Arquivo: {0}", nome));
                            }
                        }
                    }
                }

                // The Smtp object is disposed when this block ends, after the send and its result
                // handling.
                using (Smtp email = new Smtp())
                {
                    // The sender defaults to the unit's e-mail and is replaced by the account name
                    // only when emailValido accepts it as an address, for example a login written
                    // as a full e-mail address.
                    string emailremetente = pUnidade.email;
                    if (email.emailValido(pUnidade.nomecontaemail))
                    {
                        emailremetente = pUnidade.nomecontaemail;
                    }

                    // The protocols are set before connect is called; the value is whatever the
                    // caller passed, which can be SslProtocols.None.
                    email.SslProtocols = pSslProtocols;
                    // The third argument is true only when autenticacaossl is 1.
                    email.connect(pUnidade.servidorsmtp,
                                  pUnidade.servidorsmtpporta,
                                  pUnidade.autenticacaossl == 1,
                                  false);

                    // Login always uses the account name and password, whichever sender was chosen
                    // above; the third argument is true only when autenticacaosmtp is 1.
                    email.login(pUnidade.nomecontaemail,
                                pUnidade.senhacontaemail,
                                pUnidade.autenticacaosmtp == 1,
                                false);



                    EmailSend emailEnvio = new EmailSend();
                    emailEnvio.destinatario = pRegistro.emaildestinatario;
                    emailEnvio.remetente = emailremetente;
                    emailEnvio.titulo = pRegistro.emailassunto;
                    emailEnvio.corpoEmail = pRegistro.emailconteudo;
                    // An emailtipo of 2 sends the body as HTML, and any other value sends it as
                    // plain text.
                    emailEnvio.IsCorpoEmailHtml = pRegistro.emailtipo == 2;
                    emailEnvio.corpoEmailEncoding = Encoding.UTF8;
                    emailEnvio.prioridade = 1;
                    emailEnvio.copia = pRegistro.emailcopia;
                    emailEnvio.copiaOculta = pRegistro.emailcopiaoculta;
                    emailEnvio.retornarPara = pRegistro.emailretorno;
                    // The dictionary can be empty, either because attachment mode 2 was not set or
                    // because every file without content was skipped.
                    emailEnvio.anexos = anexos;
                    emailEnvio.logoEmpresa = pLogoTipo;
                    // Both flags are read from the system parameters at send time, not from the
                    // unit or the record.
                    emailEnvio.verificarEmailRemetente = ParametroSistema.VerificarEmailRemetente;
                    emailEnvio.permitirEmailRetornoComoRemetente = ParametroSistema.PermitirEmailRetornoComoRemetente;

                    ExportacaoArquivoIncluirLog(pTransacao,
                                                plog,
                                                pRegistro.id,
                                                string.Format("Enviando Email {0} - {1}", pRegistro.emaildestinatario, pRegistro.emailassunto));

                    // A send failure comes back through respEmail.erro rather than as an
                    // exception, and its text is wrapped in the abort message.
                    EmailResponse respEmail = email.envia(emailEnvio);
                    if (respEmail.erro)
                    {
                        retorno.erro = true;
                        retorno.mensagem = string.Format("Processo Abortado! Ocorreu erro ao enviar o e-mail: {0}.", respEmail.mensagem);
                    }
                    else
                    {
                        retorno.erro = false;
                        retorno.mensagem = "Sucesso!!";
                        retorno.idmensagem = respEmail.idMensagem;
                        // Only a successful send raises the shared hourly counter; failed sends
                        // and early exits leave it unchanged.
                        qtdEmailsEnviadosHora++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from any step, such as connect, login or a repeated attachment name,
                // are logged with the Windows event and then turned into an error result.
                plog.GravarLog(enuTipoLog.ERRO, this.ToString() + ".ProcessarEnviarEmail", pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte, ex: ex, pGravarEvento: true);

                // Each part is null-checked, and the returned message puts the exception message,
                // the inner exception text and the stack trace on separate lines.
                string strMensagem = ex.Message == null ? string.Empty : ex.Message.ToString();
                string strInnerException = ex.InnerException == null ? string.Empty : ex.InnerException.ToString();
                string strStackTrace = ex.StackTrace == null ? string.Empty : ex.StackTrace.ToString();

                retorno.erro = true;
                retorno.mensagem = string.Format("Message: {0}," + Environment.NewLine +
                                                 " InnerException: {1}," + Environment.NewLine +
                                                 " StackTrace: {2}", strMensagem,
                                                                     strInnerException,
                                                                     strStackTrace);
            }

            return retorno;
        }

        /// <summary>
        /// Retorna todos os protoclos SSL selecionados para a unidade
        /// </summary>
        private SslProtocols GetSslProtocols(Transacao pTransacao,
                                             Repositorio.Services.Maintenance.LogIncluir plog,
                                             int pGrupo,
                                             int pEmpresa,
                                             int pFilial,
                                             int pUnidade
                                            )
        {
            // A unit with no protocol rows gets SslProtocols.None.
            SslProtocols retorno = SslProtocols.None;

            using (unidade_sslprotocolsRepositorio rep = new unidade_sslprotocolsRepositorio(pTransacao.getContext()))
            {
                foreach (unidade_sslprotocols sslselecionado in rep.Get(x => x.grupo == pGrupo
                                                                         && x.empresa == pEmpresa
                                                                         && x.filial == pFilial
                                                                         && x.unidade == pUnidade).ToList())
                {
                    // The first row is assigned and later rows are OR-ed in; since None is zero,
                    // the result equals OR-ing all rows, so rows holding the values of Tls11 and
                    // Tls12 give Tls11 | Tls12.
                    if (retorno == SslProtocols.None)
                    {
                        // The stored id is cast straight to the enum, so it must equal the numeric
                        // value of an SslProtocols member; nothing checks that it is defined.
                        retorno = (SslProtocols)sslselecionado.idsslprotocols;
                    }
                    else
                    {
                        retorno = retorno | (SslProtocols)sslselecionado.idsslprotocols;
                    }
                }
            }

            return retorno;
        }

        /// <summary>
        /// Processar o envio automatico de Arquivos em produto no formato FTP
        /// </summary>
        private void ProcessarExportacaoFTP(Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog, List<fnc_exportacaoarquivo_buscaregistro_tipoenvio> pLstRegistro)
        {
            try
            {
                // Anonymous-type keys compare all six fields, so records that share server, user,
                // password, port, folder and connection type fall into one group and share one
                // helper.
                var lstFtpNetGroup = pLstRegistro.GroupBy(x => new { x.ftpservidor,
                                                                    x.ftpusuario,
                                                                    x.ftpsenha,
                                                                    x.ftpporta,
                                                                    x.ftpcaminhopasta,
                                                                    x.ftptipoconexao
                                                                }).Select(y => new
                                                                {
                                                                    FtpServidor = y.Key.ftpservidor,
                                                                    FtpUsuario = y.Key.ftpusuario,
                                                                    FtpSenha = y.Key.ftpsenha,
                                                                    FtpPorta = y.Key.ftpporta,
                                                                    FtpCaminhoPasta = y.Key.ftpcaminhopasta,
                                                                    FtpTipoConexao = y.Key.ftptipoconexao,
                                                                    listDoc = y
                                                                });

                // ToList runs the grouping once before the accounts are walked.
                foreach (var ftpConta in lstFtpNetGroup.ToList())
                {
                    // This try limits a failure, for instance while building the helper, to the
                    // records of this one account.
                    try
                    {
                        // The last argument is true only when ftptipoconexao is 1.
                        FTPHelperExportacao ftpHelper = new FTPHelperExportacao(ftpConta.FtpServidor,
                                                                                ftpConta.FtpUsuario,
                                                                                ftpConta.FtpSenha,
                                                                                ftpConta.FtpPorta,
                                                                                ftpConta.FtpCaminhoPasta,
                                                                                ftpConta.FtpTipoConexao == 1);

                        foreach (var registro in ftpConta.listDoc)
                        {
                            // This try lets a failing record be logged while the remaining records
                            // of the same account still run.
                            try
                            {
                                retProcessarRegistro retorno = ProcessarEnviarFTP(pTransacao,
                                                                                  plog,
                                                                                  registro,
                                                                                  ftpHelper);

                                // After the send, the export row is reloaded and marked with
                                // situacao 3, clearing emailidmensagem and dtenvio, on error, or
                                // with situacao 2 and the current time on success.
                                using (exportacaoarquivoRepositorio rep = new exportacaoarquivoRepositorio(pTransacao.getContext()))
                                {
                                    exportacaoarquivo exp = rep.Find(registro.id);

                                    if (exp != null)
                                    {
                                        if (retorno.erro)
                                        {
                                            exp.situacao = 3;
                                            exp.emailidmensagem = null;
                                            exp.dtenvio = null;
                                        }
                                        else
                                        {
                                            exp.situacao = 2;
                                            exp.dtenvio = DateTime.Now;
                                        }
                                        // A null attempt counter stays null and any other value
                                        // grows by one, so 2 becomes 3.
                                        exp.numerotentativaenvio = exp.numerotentativaenvio == null ? null : exp.numerotentativaenvio + 1;
                                        // Only these three columns are named for the update, and
                                        // SaveAll writes them for this record before the next
                                        // record is processed.
                                        rep.Atualizar(exp, new string[] { "situacao",
                                                                          "dtenvio",
                                                                          "numerotentativaenvio" });

                                        rep.SaveAll();
                                    }
                                    else
                                    {
                                        // A missing export row gets no status change, but the
                                        // error log and child processing below still run.
                                        var mensagem = string.Format("Processo Abortado! Registro exportação arquivo de código {0} não encontrado.", registro.id);
                                        plog.GravarLog(enuTipoLog.ERRO, this.ToString() + ".ProcessarExportacaoFTP.Registro", mensagem);
                                    }
                                }

                                // On error the message from ProcessarEnviarFTP is also stored in
                                // the export log of this record.
                                if (retorno.erro)
                                {
                                    ExportacaoArquivoIncluirLog(pTransacao,
                                                                plog,
                                                                registro.id,
                                                                retorno.mensagem);
                                }

                                // Children run after the parent's status has been saved, whether
                                // the send succeeded or failed, whenever registropai is 1.
                                if (registro.registropai == 1)
                                {
                                    // Buscar registros filho
                                    ProcessarExportacaoRegistrosFilhos(registro.id,
                                                                       pTransacao,
                                                                       plog);
                                }
                            }
                            catch (Exception ex)
                            {
                                plog.GravarLog(enuTipoLog.ERRO, this.ToString() + ".ProcessarExportacaoFTP.Registro", pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte, ex: ex, pGravarEvento: true);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors at the account level are logged and the loop goes on to the next
                        // account.
                        plog.GravarLog(enuTipoLog.ERRO, this.ToString() + ".ProcessarExportacaoFTP.ftpConta", pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte, ex: ex, pGravarEvento: true);
                    }
                }//foreach (var ftpConta in lstFtpNetGroup.ToList())

            }
            catch (Exception ex)
            {
                // This outer catch covers failures outside the loops, such as during grouping, and
                // only logs them.
                plog.GravarLog(enuTipoLog.ERRO, this.ToString() + ".ProcessarExportacaoFTP", pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte, ex: ex, pGravarEvento: true);
            }
        }

    }
}
