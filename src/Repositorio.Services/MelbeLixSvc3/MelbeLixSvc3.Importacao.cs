/*
 * Fills e-mail templates by replacing "{? PARAM name}" markers with fields of a queued e-mail
 * occurrence and "{? QUERY key}" markers with the values of a result row, and collects http links
 * found in text. It also holds background polling loops that run while bNonStop is true. The
 * pre-export loop reads pending records, starts up to four worker threads tracked in
 * ControleExecucaoThreadProcessarPreExportacaoArquivo, and carries the rest over to its next pass.
 * Each worker opens its own transaction and log, processes the record's pending compositions, then
 * updates the record's status. GerarArquivoRPT builds a file either from the NFS-e web service or
 * by sending a stored RPT report and database connection data to the report web service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Repositorio.Util;

namespace Repositorio.Services.MelbeLixSvc3
{
	public partial class MelbeLixSvc3
	{
        /// <summary>
        /// Known parameter names are read from the markers in the text and resolved one by one.
        /// Replace swaps every occurrence at once, so a name repeated in the text is fully handled
        /// on its first visit and later visits change nothing. For example, "Doc {? PARAM
        /// seriemanifesto}" becomes "Doc " followed by the seriemanifesto value. Unknown names fall
        /// through the switch and their markers stay in the text unchanged.
        /// </summary>
        public string trocarParametrosEmail(string pTextoAlteracao, Entidades.Repositorios.ocorrencia_filaemail pOcorFilaEmail, IDictionary<string, object> pLinha)
		{
			//varrer se existe algum parâmetro usado no texto do e-mail:
			foreach (string sParam in pTextoAlteracao.GetSubStrings("{? PARAM ", "}"))
			{
				// Names match exactly and case-sensitively, so "{? PARAM Ocorrencia}" is left as
				// written.
				switch (sParam)
				{
                    case "tipodocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM tipodocumentoorigem}", pOcorFilaEmail.tipodocumentoorigem.ToString());
						break;
					case "grupodocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM grupodocumentoorigem}", pOcorFilaEmail.grupodocumentoorigem.ToString());
						break;
					case "empresadocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM empresadocumentoorigem}", pOcorFilaEmail.empresadocumentoorigem.ToString());
						break;
					case "filialdocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM filialdocumentoorigem}", pOcorFilaEmail.filialdocumentoorigem.ToString());
						break;
					case "unidadedocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM unidadedocumentoorigem}", pOcorFilaEmail.unidadedocumentoorigem.ToString());
						break;
					case "cnpjcpfcodigoemissordocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM cnpjcpfcodigoemissordocumentoorigem}", pOcorFilaEmail.cnpjcpfcodigoemissordocumentoorigem.ToString());
						break;
					case "dtemissaodocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM dtemissaodocumentoorigem}", pOcorFilaEmail.dtemissaodocumentoorigem.ToString());
						break;
					case "diferenciadornumerodocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM diferenciadornumerodocumentoorigem}", pOcorFilaEmail.diferenciadornumerodocumentoorigem.ToString());
						break;
					case "seriedocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM seriedocumentoorigem}", pOcorFilaEmail.seriedocumentoorigem.ToString());
						break;
					case "numerosequenciadocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM numerosequenciadocumentoorigem}", pOcorFilaEmail.numerosequenciadocumentoorigem.ToString());
						break;
					case "filialdigitadodocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM filialdigitadodocumentoorigem}", pOcorFilaEmail.filialdigitadodocumentoorigem.ToString());
						break;
					case "unidadedigitadodocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM unidadedigitadodocumentoorigem}", pOcorFilaEmail.unidadedigitadodocumentoorigem.ToString());
						break;
					case "sequenciadocumentoorigem":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM sequenciadocumentoorigem}", pOcorFilaEmail.sequenciadocumentoorigem.ToString());
						break;
					case "grupomanifesto":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM grupomanifesto}", pOcorFilaEmail.grupomanifesto.ToString());
						break;
					case "empresamanifesto":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM empresamanifesto}", pOcorFilaEmail.empresamanifesto.ToString());
						break;
					case "filialmanifesto":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM filialmanifesto}", pOcorFilaEmail.filialmanifesto.ToString());
						break;
					case "unidademanifesto":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM unidademanifesto}", pOcorFilaEmail.unidademanifesto.ToString());
						break;
					case "diferenciadornumeromanifesto":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM diferenciadornumeromanifesto}", pOcorFilaEmail.diferenciadornumeromanifesto.ToString());
						break;
					case "seriemanifesto":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM seriemanifesto}", pOcorFilaEmail.seriemanifesto.ToString());
						break;
					case "numerosequenciamanifesto":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM numerosequenciamanifesto}", pOcorFilaEmail.numerosequenciamanifesto.ToString());
						break;
					case "ocorrencia":
						pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM ocorrencia}", pOcorFilaEmail.ocorrencia.ToString());
						break;
                    case "numeronotafiscaldocumentoorigem":
                        pTextoAlteracao = pTextoAlteracao.Replace("{? PARAM numeronotafiscaldocumentoorigem}", pOcorFilaEmail.numeronotafiscaldocumentoorigem.ToString());
                        break;
                }
			}

			//varrer se existe algum campo usado no texto do e-mail:
			foreach (var fLinha in pLinha)
			{
				// Every column of the row is tried, whether or not the text uses it. Keys match
				// exactly. A null value makes ToString throw, and that exception goes back to the
				// caller.
				pTextoAlteracao = pTextoAlteracao.Replace("{? QUERY " + fLinha.Key + "}", fLinha.Value.ToString());
			}

			// PARAM markers are replaced before QUERY markers. A PARAM value that itself contains
			// a "{? QUERY key}" marker is therefore filled in by the second loop.
			return pTextoAlteracao;
		}

		//função para fazer replace de links
		protected List<String> getLink(string txt)
		{
			System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex("http://([\\w+?\\.\\w+])+([a-zA-Z0-9\\~\\!\\@\\#\\$\\%\\^\\&amp;\\*\\(\\)_\\-\\=\\+\\\\\\/\\?\\.\\:\\;\\'\\,]*)?",
								  System.Text.RegularExpressions.RegexOptions.IgnoreCase);

			// Matches come back in order of position, and duplicates are kept. Text with no link
			// gives an empty list.
			System.Text.RegularExpressions.MatchCollection m = r.Matches(txt);
			List<String> tags = new List<String>();

			foreach ( System.Text.RegularExpressions.Match item in m )
			{
                    tags.Add(item.Value);
			}

			return tags;
		}

		/// <summary>
		/// Each pass opens a transaction and a log bound to it, prunes finished import threads,
		/// then sleeps. The date filter computed inside the pass feeds nothing else in this method.
		/// </summary>
		public void ExecutarProcedimentoProcessarImportacao()
        {
			try
			{
				while (bNonStop)
				{
					using (DAL.Contexto.Transacao ctx = new DAL.Contexto.Transacao())
					{
						Repositorio.Services.Maintenance.LogIncluir plog = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.MelbeLixSvc3, EventoWindowsLog, EventoWindowsFonte, ctx.getContext());
						// Hooks the log's write method into the transaction so procedure logging
						// goes through the same log object.
						ctx.SetProcedureLog(plog.GravaLog);

						//EXCLUSÃO DE THREADS FINALIZADAS
						RemoveThreadListaProcessarImportacao(plog);

						DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);
                    }
					// Checked again so that a stop request made during the pass skips the wait and
					// leaves the loop at once.
					if (bNonStop)
					{
						System.Threading.Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento, 1));
					}
				}

				//Antes de encerrar serviço, assegura de remover as threads finalizadas
				if (!bNonStop)
				{
					// Called without a log, so removals are not recorded. Because bNonStop is
					// false here, live threads are joined and this call blocks until they finish.
					RemoveThreadListaProcessarImportacao();
				}
			}
			catch (Exception ex)
			{
				// An exception anywhere ends the loop for good. It is written only to the Windows
				// event log.
				Util.EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
			}
		}

        /// <summary>
        /// Prunes ControleExecucaoThreadProcessarImportacao. Dead threads are always removed. Live
        /// threads are removed only when the service is stopping, after Join waits for them to end.
        /// </summary>
        private void RemoveThreadListaProcessarImportacao(Repositorio.Services.Maintenance.LogIncluir plog = null)
        {
            try
            {
                //Antes de encerrar serviço, assegura de remover as threads finalizadas

                foreach (ControleEmissao cntl in ControleExecucaoThreadProcessarImportacao.ToList())
                {

                    // Iteration runs over a ToList copy, because removing entries from the list
                    // being enumerated would throw InvalidOperationException.
                    if (!cntl.thrd.IsAlive)
                    {
                        if (plog != null)
                        {
                            plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Debug, "RemoveThreadListaProcessarImportacao", cntl.processo, cntl.controle, pCnpjCpfCodigoEmissor: "REMOVIDO");

                        }
                        
                        ControleExecucaoThreadProcessarImportacao.Remove(cntl);
                    }
                    else
                    {
                        if (!bNonStop)
                        {
                            cntl.thrd.Join();
                            ControleExecucaoThreadProcessarImportacao.Remove(cntl);
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                if (plog != null)
                {
                    // An exception stops pruning the remaining entries until the next call. With a
                    // null plog it is swallowed without any record.
                    plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, "RemoveThreadListaProcessarImportacao", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                }


            }
        }

        /// <summary>
        /// Returns a retGerarArquivo filled with content, name, extension, size and flags. Failures
        /// come back as erro = true with a message instead of being thrown, except when logging in
        /// the catch block fails.
        /// </summary>
        private retGerarArquivo GerarArquivoRPT(DAL.Contexto.Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog, Entidades.Repositorios.preexportacaoarquivo_composicao pPreExportacaoArqComp)
        {
			retGerarArquivo fRetGerarArquivo = new retGerarArquivo();

			try
			{
                // An electronic NFS-e (tipodocumento 10 with emissaoeletronica 1) is rendered by
                // the NFS-e web service. Every other document goes through the stored RPT report.
                if (pPreExportacaoArqComp.tipodocumento == 10 && pPreExportacaoArqComp.emissaoeletronica == 1)
				{
                    using (var svcNFSe = new WS.NFSe.NFSe())
                    {
                        // Adds a trailing slash to the shared parameter itself, so later calls
                        // find it already there. A root ending in "app" becomes "app/" before the
                        // service path is appended. An empty root makes Substring throw, and that
                        // lands in the catch block.
                        if (ParametroSistema.EDIWS_RaizUrl.Substring(ParametroSistema.EDIWS_RaizUrl.Length - 1, 1) != "/")
                        {
                            ParametroSistema.EDIWS_RaizUrl = ParametroSistema.EDIWS_RaizUrl + "/";
                        }
                        svcNFSe.Url = ParametroSistema.EDIWS_RaizUrl + "DrateVio/EDIWS/NFSe.asmx"; 
                        // Each key is read with .Value, so a null key throws
                        // InvalidOperationException and becomes an error result.
                        fRetGerarArquivo.conteudoarquivo = svcNFSe.GerarDANFSe(pPreExportacaoArqComp.grupo.Value, pPreExportacaoArqComp.empresa.Value, pPreExportacaoArqComp.filial.Value, pPreExportacaoArqComp.unidade.Value, pPreExportacaoArqComp.diferenciadornumero.Value, pPreExportacaoArqComp.serie.Value, pPreExportacaoArqComp.numerosequencia.Value);
                    }
                    fRetGerarArquivo.erro = false;
					fRetGerarArquivo.mensagem = "Sucesso!";
                    // The name is built from the access key, e.g. key K gives "NFS-e_K.pdf" with
                    // extension "pdf".
                    fRetGerarArquivo.nomearquivo = string.Format("NFS-e_{0}.pdf", pPreExportacaoArqComp.chaveacesso);
					fRetGerarArquivo.extensao = System.IO.Path.GetExtension(fRetGerarArquivo.nomearquivo).Replace(".", string.Empty);
					fRetGerarArquivo.tamanho = fRetGerarArquivo.conteudoarquivo.Length;
                    // The result is flagged as empty when the service returned no bytes.
                    if (fRetGerarArquivo.conteudoarquivo == null || fRetGerarArquivo.conteudoarquivo.Length == 0)
                    {
                        fRetGerarArquivo.arquivovazio = true;
                    }
                    else
                    {
                        fRetGerarArquivo.arquivovazio = false;
                    }
                }
                else
                {
					Entidades.Repositorios.relatorio fRelatorio = null;
                    Entidades.Repositorios.relatorio_upload fRelUpload = null;

                    using (DAL.Repositorios.relatorio_uploadRepositorio fRelUploadRepositorio = new DAL.Repositorios.relatorio_uploadRepositorio(pTransacao.getContext()))
					{
                        // A direct upload id takes priority. Otherwise the oldest upload (lowest
                        // id) of the linked report is used.
                        if (pPreExportacaoArqComp.idrelatorio_upload != null)
                        {
                            fRelUpload = fRelUploadRepositorio.Find(pPreExportacaoArqComp.idrelatorio_upload);
                        }
                        else if (pPreExportacaoArqComp.idrelatorio != null)
                        {
                            fRelUpload = fRelUploadRepositorio.Get(x => x.idrelatorio == pPreExportacaoArqComp.idrelatorio).OrderBy(x => x.id).FirstOrDefault();
                        }
					}
					// Neither id is set, or no upload was found: generation stops here.
					if (fRelUpload == null)
					{
						fRetGerarArquivo.erro = true;
						fRetGerarArquivo.mensagem = "Processo Abortado! Relatório não encontrado.";
						return fRetGerarArquivo;
					}

					using (DAL.Repositorios.relatorioRepositorio fRelatorioRepositorio = new DAL.Repositorios.relatorioRepositorio(pTransacao.getContext()))
					{
						fRelatorio = fRelatorioRepositorio.Find(fRelUpload.idrelatorio);
					}

					WS.AvaWebRPT.ConexaoBD fConexaoBD = new WS.AvaWebRPT.ConexaoBD();
					// Connection details are parsed from the "ConnDB" connection string and sent
					// to the report service, so the report queries the same database.
					Util.ConnectionString dbconn = new Util.ConnectionString(System.Configuration.ConfigurationManager.ConnectionStrings["ConnDB"].ProviderName, System.Configuration.ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
					fConexaoBD.servidor = dbconn.Servidor;
					fConexaoBD.porta = Convert.ToString(dbconn.Porta);
					fConexaoBD.banco = dbconn.NomeBanco;
					fConexaoBD.usuario = dbconn.Usuario;
					fConexaoBD.senha = dbconn.Senha;

					List<WS.AvaWebRPT.Param> fParametro = new List<WS.AvaWebRPT.Param>();

                    // Each "valor" key in the stored JSON is renamed to "value" to fit the Param
                    // type, e.g. "valor":"1" becomes "value":"1". The replace also hits any value
                    // written exactly as "valor" in quotes.
                    fParametro=  (new System.Web.Script.Serialization.JavaScriptSerializer()).Deserialize<List<WS.AvaWebRPT.Param>>(pPreExportacaoArqComp.parametro.Replace("\"valor\"", "\"value\""));

					string cArquivoGerar = "";
					// The output name depends on tipodocumentogerar. Values 1 and 3 build the same
					// PDF names, and 4 builds a text name. Any other value leaves the name empty.
					switch (pPreExportacaoArqComp.tipodocumentogerar)
					{
						case 1: //(1-PDF)
							    if (pPreExportacaoArqComp.tipodocumento == 59)
								{
										cArquivoGerar = string.Format("CCe_{0}_{1}-{2}.pdf", pPreExportacaoArqComp.tipodocumento == 12 ? "NF-e" : "CT-e", pPreExportacaoArqComp.numerosequencia, pPreExportacaoArqComp.chaveacesso);
								}
								else if (pPreExportacaoArqComp.tipodocumento == 10)
								{
										cArquivoGerar = string.Format("NFS_{0}.pdf", pPreExportacaoArqComp.numerosequencia);
								}
								else if (pPreExportacaoArqComp.tipodocumento == 13)
								{
										cArquivoGerar = string.Format("CRT_{0}.pdf", pPreExportacaoArqComp.numerosequencia);
								}
								else
								{
										// Traced: tipodocumento 6, numerosequencia 123 and key K
										// give "CT-e_123-K.pdf". Type 7 with upload id 5 and no
										// key gives "5FAT_123.pdf". Type 20 gives "DOC20_123.pdf".
										cArquivoGerar = string.Format("{0}_{1}{2}.pdf", pPreExportacaoArqComp.tipodocumento == 12 ? "NF-e" : pPreExportacaoArqComp.tipodocumento == 6 ? "CT-e" : pPreExportacaoArqComp.tipodocumento == 7 ? fRelUpload.id.ToString() + "FAT" : pPreExportacaoArqComp.tipodocumento == 142 ? "MDF-e" : "DOC" + pPreExportacaoArqComp.tipodocumento, pPreExportacaoArqComp.numerosequencia, (pPreExportacaoArqComp.chaveacesso == null ? "" : "-" + pPreExportacaoArqComp.chaveacesso));
								}
						    break;
						case 3: //3-PDF(EnviarEmail)
                                if (pPreExportacaoArqComp.tipodocumento == 59)
                                {
                                    cArquivoGerar = string.Format("CCe_{0}_{1}-{2}.pdf", pPreExportacaoArqComp.tipodocumento == 12 ? "NF-e" : "CT-e", pPreExportacaoArqComp.numerosequencia, pPreExportacaoArqComp.chaveacesso);
                                }
                                else if (pPreExportacaoArqComp.tipodocumento == 10)
                                {
                                    cArquivoGerar = string.Format("NFS_{0}.pdf", pPreExportacaoArqComp.numerosequencia);
                                }
                                else if (pPreExportacaoArqComp.tipodocumento == 13)
                                {
                                    cArquivoGerar = string.Format("CRT_{0}.pdf", pPreExportacaoArqComp.numerosequencia);
                                }
                                else
                                {
                                    cArquivoGerar = string.Format("{0}_{1}{2}.pdf", pPreExportacaoArqComp.tipodocumento == 12 ? "NF-e" : pPreExportacaoArqComp.tipodocumento == 6 ? "CT-e" : pPreExportacaoArqComp.tipodocumento == 7 ? fRelUpload.id.ToString() + "FAT" : pPreExportacaoArqComp.tipodocumento == 142 ? "MDF-e" : "DOC" + pPreExportacaoArqComp.tipodocumento, pPreExportacaoArqComp.numerosequencia, (pPreExportacaoArqComp.chaveacesso == null ? "" : "-" + pPreExportacaoArqComp.chaveacesso));
                                }
                            break;
						case 4: //4-Texto
							// Gets a 12-digit local timestamp, e.g. "EDI_123_" followed by
							// yyyyMMddHHmm and ".txt".
							cArquivoGerar = string.Format("EDI_{0}_{1}.txt", pPreExportacaoArqComp.numerosequencia, DateTime.Now.ToString("yyyyMMddHHmm"));
							break;
                    }

                    using (var svcWebRPT = new WS.AvaWebRPT.WebRPT())
                    {
                        svcWebRPT.Url = ParametroSistema.AvaWebRPT_Url;
                        svcWebRPT.Timeout = ParametroSistema.TimeOutAvaWebRPTConsultaLatromi * 1000000;
                        List<WS.AvaWebRPT.ImpItem> fImpList = new List<WS.AvaWebRPT.ImpItem>();
                        // Exactly one print item is sent inside one report, which is why only
                        // retImpList[0] is read back.
                        fImpList.Add(new WS.AvaWebRPT.ImpItem { nomePDF = cArquivoGerar, paramList = fParametro.ToArray() });
                        List<WS.AvaWebRPT.Rpt> fRelatorioList = new List<WS.AvaWebRPT.Rpt>();
                        // The report travels as the uploaded file bytes, with caminhoRPT left
                        // null. Its name is the file-name part of nomerelatorio.
                        fRelatorioList.Add(new WS.AvaWebRPT.Rpt { nome = System.IO.Path.GetFileName(fRelatorio.nomerelatorio), arquivoRPT = fRelUpload.conteudoarquivo, caminhoRPT = null, conexaoBD = fConexaoBD, impList = fImpList.ToArray() });

                        WS.AvaWebRPT.SolicImp FiltroSolicImp = new WS.AvaWebRPT.SolicImp();
                        FiltroSolicImp.versao = @"1.00";
                        FiltroSolicImp.RPT = fRelatorioList.ToArray();
                        WS.AvaWebRPT.RetSolicImp fRetSolicImp = svcWebRPT.GerarPDF(FiltroSolicImp);
                        // A situacaoProcessamento of 0 is treated as success. Any other value
                        // yields an error carrying the service's message.
                        if (fRetSolicImp.situacaoProcessamento == 0)
                        {
                            fRetGerarArquivo.erro = false;
                            fRetGerarArquivo.mensagem = "Sucesso!";
                            fRetGerarArquivo.nomearquivo = System.IO.Path.GetFileName(cArquivoGerar);
                            fRetGerarArquivo.conteudoarquivo = fRetSolicImp.retImpList[0].arquivoGerado;
                            fRetGerarArquivo.extensao = System.IO.Path.GetExtension(cArquivoGerar).Replace(".", string.Empty);
                            fRetGerarArquivo.tamanho = fRetGerarArquivo.conteudoarquivo.Length;
                            // The file counts as empty when the service reports no records or
                            // returns no content.
                            if (fRetSolicImp.retImpList[0].quantidadeRegistro <= 0 || fRetGerarArquivo.conteudoarquivo == null)
                            {
                                fRetGerarArquivo.arquivovazio = true;
                            }
                            else
                            {
                                fRetGerarArquivo.arquivovazio = false;
                            }
                        }
                        else
                        {
                            fRetGerarArquivo.erro = true;
                            fRetGerarArquivo.mensagem = string.Format("Processo Abortado! Erro ao gerar PDF a partir do RPT: {0}, Mensagem: {1}.", fRelatorio.nomerelatorio, fRetSolicImp.mensagemRespota);
                            fRetGerarArquivo.nomearquivo = cArquivoGerar;
                        }
                    }
                }
			}
            catch (Exception ex)
            {
                // Needs a non-null plog. The caller then gets the message, inner exception and
                // stack trace as one text.
                plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, ToString() + ".GerarArquivoRPT", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
                string cmsg = ex.Message == null ? "" : ex.Message;
                string cinnerex = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string cstack = ex.StackTrace == null ? "" : ex.StackTrace;
                fRetGerarArquivo.erro = true;
                fRetGerarArquivo.mensagem = string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", cmsg, cinnerex, cstack);
            }
			return fRetGerarArquivo;
		}

        /// <summary>
        /// cGefu holds the current record id as text, which is the key used to spot a record
        /// already running. fRegistro carries records that could not start to the next pass,
        /// instead of querying them again.
        /// </summary>
        public void ExecutarProcedimentoProcessarPreExportacaoArquivo()
        {
			string cGefu = "";
			try
			{
				List<Entidades.Repositorios.preexportacaoarquivo> fRegistro = null;
				while (bNonStop)
				{
					using (DAL.Contexto.Transacao ctx = new DAL.Contexto.Transacao())
					{
						Repositorio.Services.Maintenance.LogIncluir plog = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.MelbeLixSvc3, EventoWindowsLog, EventoWindowsFonte, ctx.getContext());
						ctx.SetProcedureLog(plog.GravaLog);

						//EXCLUSÃO DE THREADS FINALIZADAS
						RemoveThreadListaProcessarPreExportacaoArquivo(plog);
						//-----> PERMITE SOMENTE 4 PROCESSOS SIMULTANEOS
						int nQtd_Background = 4;
						// The limit is compared against the number of tracked threads, finished
						// ones included until they are pruned at the start of a pass.
						int nAtual = 0;
						// Only records created within the last DiaAnteriorProcessarDocumento days
						// are picked up.
						DateTime dtInclusaoFiltro = DateTime.Now.AddDays(-ParametroSistema.DiaAnteriorProcessarDocumento);
						List<Entidades.Repositorios.preexportacaoarquivo> fListaPreExportacaoArquivo = null;

						// The database is queried only when nothing was carried over. It returns
						// records in status 1 or 5, oldest id first.
						if (fRegistro == null)
						{
							using (DAL.Repositorios.preexportacaoarquivoRepositorio fPreExportacaoArquivoRepositorio = new DAL.Repositorios.preexportacaoarquivoRepositorio(ctx.getContext()))
							{
								fListaPreExportacaoArquivo = fPreExportacaoArquivoRepositorio
									.Get(x => (x.situacao == 1 || x.situacao == 5)
												&& x.dtinc >= dtInclusaoFiltro
										).OrderBy(x => x.id).ToList();
							}
						}
						else
						{
							// The carried-over list is used once and then cleared, so the
							// following pass queries again unless records overflow again.
							fListaPreExportacaoArquivo = fRegistro;
							fRegistro = null;
						}
						foreach (Entidades.Repositorios.preexportacaoarquivo item in fListaPreExportacaoArquivo)
						{
							try
							{
								// Re-read for every record, so threads started earlier in this
								// loop count toward the limit. If counting fails, the last value
								// is kept.
								nAtual = ControleExecucaoThreadProcessarPreExportacaoArquivo.Count();
							}
							catch (Exception ex)
							{
								plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, ToString() + ".ExecutarProcedimentoProcessarPreExportacaoArquivo", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
							}
							// Traced: with 3 threads tracked and 3 records, the first record
							// starts (count 3→4) and the other two go to fRegistro.
							if (nAtual >= nQtd_Background)
							{
								if (fRegistro == null)
								{
									fRegistro = new List<Entidades.Repositorios.preexportacaoarquivo>();
								}
								fRegistro.Add(item);
							}
							else
							{
								cGefu = string.Format("{0}", item.id);
								// A record whose id already has a tracked thread is skipped. The
								// query can return it again while it is still pending, and this
								// check prevents a second thread for it.
								if (ControleExecucaoThreadProcessarPreExportacaoArquivo.Where(x => x.processo == "PREEXPORTACAOARQUIVO" && x.controle == cGefu).FirstOrDefault() == null)
								{
									ControleEmissao cntlEvento = new ControleEmissao();
									cntlEvento.processo = "PREEXPORTACAOARQUIVO";
									cntlEvento.controle = cGefu;
									cntlEvento.dtexecucao = DateTime.Now;
									// The delegate captures the foreach variable, which in C# 5
									// and later is fresh on each iteration, so every thread gets
									// its own record.
									cntlEvento.thrd = new System.Threading.Thread(delegate () { ThreadProcessarPreExportacaoArquivo(item); });
									cntlEvento.thrd.Start();
									ControleExecucaoThreadProcessarPreExportacaoArquivo.Add(cntlEvento);
									plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Debug, "ControleExecucaoThreadProcessarPreExportacaoArquivo", cntlEvento.processo, cntlEvento.controle, pCnpjCpfCodigoEmissor: "ADICIONADO");
								}
							}
						}
					}
					if (bNonStop)
					{
						// A pass with nothing deferred waits with the arguments 5, 1, while one
						// with deferred records uses 10, 2.
						if (fRegistro == null)
						{
							System.Threading.Thread.Sleep(BuscaTempoPadrao(5, 1));
						}
						else
						{
							System.Threading.Thread.Sleep(BuscaTempoPadrao(10, 2));
						}
					}
				}

				//Antes de encerrar serviço, assegura de remover as threads finalizadas
				if (!bNonStop)
				{
					// Joins threads that are still running before the loop exits, without logging.
					RemoveThreadListaProcessarPreExportacaoArquivo(null);
				}
			}
			catch (Exception ex)
			{
				Util.EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
			}
		}

		/// <summary>
		/// Thread entry point. It opens its own transaction and log, so no database context is
		/// shared with the polling loop. Exceptions are caught here, because an unhandled exception
		/// on a thread would end the whole process.
		/// </summary>
		public void ThreadProcessarPreExportacaoArquivo(Entidades.Repositorios.preexportacaoarquivo pRegistro)
        {
			try
			{
				using (DAL.Contexto.Transacao ctx = new DAL.Contexto.Transacao())
				{
					Repositorio.Services.Maintenance.LogIncluir plog = new Repositorio.Services.Maintenance.LogIncluir(Repositorio.Services.Maintenance.Enums.enuCodigoServico.MelbeLixSvc3, EventoWindowsLog, EventoWindowsFonte, ctx.getContext());
					ctx.SetProcedureLog(plog.GravaLog);

					ProcessarPreExportacaoArquivo(ctx, plog, pRegistro);
				}
			}
			catch (Exception ex)
			{
				Util.EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, System.Diagnostics.EventLogEntryType.Error, ex);
			}
		}

		/// <summary>
		/// Compositions of the record in status 1 or 5 are loaded with ToList before any is
		/// processed. The record's status is updated only after the loop, and an exception escaping
		/// a composition skips that update and is logged.
		/// </summary>
		public void ProcessarPreExportacaoArquivo(DAL.Contexto.Transacao pTransacao, Repositorio.Services.Maintenance.LogIncluir plog, Entidades.Repositorios.preexportacaoarquivo pRegistro)
        {
			try
			{
				using (DAL.Repositorios.preexportacaoarquivo_composicaoRepositorio fPreExportacaoArquivoCompRepositorio = new DAL.Repositorios.preexportacaoarquivo_composicaoRepositorio(pTransacao.getContext()))
				{
					foreach (Entidades.Repositorios.preexportacaoarquivo_composicao fPreExportacaoArquivoComp in fPreExportacaoArquivoCompRepositorio.Get(x => x.idpreexportacaoarquivo == pRegistro.id && (x.situacao == 1 || x.situacao == 5)).ToList())
					{
							// Compositions run one after another on this thread, in the order the
							// repository returns them.
							ProcessarPreExportacaoArquivoComposicao(pTransacao, plog, pRegistro, fPreExportacaoArquivoComp);
					}
					// Runs once per record, after all its pending compositions, with the same
					// transaction and log.
					AtualizarSituacaoPreExportacaoArquivoGerarExportacaoArquivo(pTransacao, plog, pRegistro);
				}
			}
			catch (Exception ex)
			{
				plog.GravarLog(Repositorio.Services.Maintenance.Enums.enuTipoLog.Error, ToString() + ".ProcessarPreExportacaoArquivo", ex: ex, pGravarEvento: true, pEventoWindowsLog: EventoWindowsLog, pEventoWindowsFonte: EventoWindowsFonte);
			}
		}
	}
}
