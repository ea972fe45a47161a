/*
 * Cancels freight contracts and risk-management records through SOAP web services whose addresses
 * start from cUrlWebService. It also finds earlier manifests that are still open for the same
 * vehicle and route, and turns a minute or second count into a TimeSpan. The two cancel methods
 * follow one pattern. Each starts with erro set to true and skips the service call when the
 * company's web-service access key is empty. Erro is cleared only on a confirmed cancellation. On
 * any exception the method writes the details to the Windows event log and to plog, then returns
 * normally instead of rethrowing.
 */
using Newtonsoft.Json.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using Services.WS.SolriRa;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web.Services;

namespace Repositorio.Services.ProcessamentoDocumentoEletronico
{
	public partial class ProcessamentoDocumentoEletronico
	{
		/// <summary>
		/// Cancels contract pSequenciaPEF through PEF.CancelarContratoFrete and reports the outcome
		/// only through the returned erro flag and mensagem text. Callers must check erro, because
		/// no exception leaves this method's catch.
		/// </summary>
		private ProcessamentoDocumentoEletronico.RetornoProcedimento processarCancelamentoPEF(empresa_configuracao empresa_configuracao, int pGrupo, int pEmpresa, long pSequenciaPEF, int pAdministradoraPEF, string pJustificativa, Transacao pTransacao, LogIncluir plog)
		{
			ProcessamentoDocumentoEletronico.RetornoProcedimento retornoProcedimento = new ProcessamentoDocumentoEletronico.RetornoProcedimento();
			string str = "";
			// Failure is the default, so every path except the accepted web-service reply (the
			// else branch below) reports an error.
			retornoProcedimento.erro = true;
			Services.WS.PEF.PEF pEF = new Services.WS.PEF.PEF();
			// The relative path is appended by plain concatenation, so cUrlWebService must already
			// end with a slash.
			pEF.Url = string.Concat(this.cUrlWebService, "DrateVio/EDIWS/PEF.asmx");
			// For a SOAP client proxy this value is in milliseconds, so a slow cancellation may
			// block for up to ten minutes.
			pEF.Timeout = 600000;
			try
			{
				try
				{
					// Without the access key the service is never called, and the method returns
					// erro true with a message naming the group and company.
					if (!string.IsNullOrEmpty(empresa_configuracao.chaveacessowebservicedocumentoeletronico))
					{
						Services.WS.PEF.RetornoWSDrateVio retornoWSDrateVio = pEF.CancelarContratoFrete(pGrupo, pEmpresa, pSequenciaPEF, pJustificativa);
						// A SituacaoEnvio of Item2 is the only reply treated as a rejection; any
						// other value falls to the else branch and counts as success.
						if (retornoWSDrateVio.SituacaoEnvio == Services.WS.PEF.SituacaoEnvio.Item2)
						{
							// Builds the rejection text through fnc_pef_mensagemauxiliarFuncao on
							// the current transaction's context, passing the administrator code,
							// the reply's message code as a string and the full reply message.
							str = new fnc_pef_mensagemauxiliarFuncao(pTransacao.getContext()).Executar(pAdministradoraPEF, retornoWSDrateVio.CodigoMensagemAdministradora.ToString(), retornoWSDrateVio.MensagemCompleta);
							// Prefixes the text with the method name and all four arguments, so
							// the log entry can be traced to the exact call.
							str = string.Concat(string.Format("Retorno do EDIWS método \"PEF.CancelarContratoFrete\" paramêtros({0},{1},{2},{3}): ", new object[] { pGrupo, pEmpresa, pSequenciaPEF, pJustificativa }), Environment.NewLine, str);
							retornoProcedimento.mensagem = str;
							// Every log entry in this method passes 133 and pSequenciaPEF as its
							// identifying values, with the level changing by outcome.
							plog.GravarLog(enuTipoLog.Warning, string.Concat(ToString(), ".processarCancelamentoPEF"), str, null, (int?)133, pGrupo, pEmpresa, (int?)null, (int?)null, (int?)null, (int?)null, (long?)pSequenciaPEF, null, null);
						}
						else
						{
							str = string.Concat(string.Format("Retorno do EDIWS método \"PEF.CancelarContratoFrete\" paramêtros({0},{1},{2},{3}): ", new object[] { pGrupo, pEmpresa, pSequenciaPEF, pJustificativa }), Environment.NewLine, retornoWSDrateVio.MensagemCompleta);
							retornoProcedimento.mensagem = str;
							retornoProcedimento.erro = false;
							plog.GravarLog(enuTipoLog.Debug, string.Concat(ToString(), ".processarCancelamentoPEF"), str, null, (int?)133, pGrupo, pEmpresa, (int?)null, (int?)null, (int?)null, (int?)null, (long?)pSequenciaPEF, null, null);
						}
					}
					else
					{
						str = string.Format("Campo \"empresa_configuracao.chaveacessowebservicedocumentoeletronico\" não está preenchido grupo: {0}, empresa: {1}.", pGrupo, pEmpresa);
						retornoProcedimento.mensagem = str;
						plog.GravarLog(enuTipoLog.Warning, string.Concat(ToString(), ".processarCancelamentoPEF"), str, null, (int?)133, pGrupo, pEmpresa, (int?)null, (int?)null, (int?)null, (int?)null, (long?)pSequenciaPEF, null, null);
					}
				}
				catch (Exception exception)
				{
					// Each part is replaced by an empty string when null, so the formatting below
					// never prints a null.
					string message = (exception.Message == null ? "" : exception.Message);
					string str1 = (exception.InnerException == null ? "" : exception.InnerException.ToString());
					string stackTrace = (exception.StackTrace == null ? "" : exception.StackTrace);
					// Masks credentials before the connection string reaches the event log, e.g.
					// "Server=s;Password=abc;" becomes "Server=s;Password=***;". If no "ConnDB"
					// entry exists, this line throws from inside the catch.
					string connectionString = Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString, @"(?i)(password|pwd)\s*=[^;]*", "$1=***");
					string url = pEF.Url;
					EventoWindows.GravarEvento(ProcessamentoDocumentoEletronico.EventoWindowsLog, ProcessamentoDocumentoEletronico.EventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3};\r\n Url WebService: {4}", new object[] { message, str1, stackTrace, connectionString, url }), System.Diagnostics.EventLogEntryType.Error, null);
					// The caller's message and the plog entry leave out the connection string,
					// which goes only to the Windows event log.
					str = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}" + Environment.NewLine + " Url WebService: {3}.", new object[] { message, str1, stackTrace, url });
					retornoProcedimento.mensagem = str;
					plog.GravarLog(enuTipoLog.Error, string.Concat(ToString(), ".processarCancelamentoPEF"), str, null, (int?)133, pGrupo, pEmpresa, (int?)null, (int?)null, (int?)null, (int?)null, (long?)pSequenciaPEF, null, null);
				}
			}
			finally
			{
				// The outer finally disposes the proxy even when the catch block itself throws.
				pEF.Dispose();
			}
			return retornoProcedimento;
		}

		/// <summary>
		/// Asks SolriRa.CancelarGerenciamentoRisco to cancel record pSequenciaGR, then decides
		/// success from the stored record, not from the service reply. Like the PEF method, it
		/// returns erro and mensagem and never lets an exception escape.
		/// </summary>
		private RetornoProcedimento processarCancelamentoGerenciamentoRisco(empresa_configuracao pEmpresa_configuracao, long pSequenciaGR, string pJustificativa, Transacao pTransacao, LogIncluir plog)
		{
			RetornoProcedimento retornoProcedimento = new RetornoProcedimento();
			string str = "";
			retornoProcedimento.erro = true;
			SolriRa solriRa = new SolriRa();
			solriRa.Url = string.Concat(this.cUrlWebService, "DrateVio/EDIWS/SolriRa.asmx");
			solriRa.Timeout = 600000;
			try
			{
				try
				{
					if (!string.IsNullOrEmpty(pEmpresa_configuracao.chaveacessowebservicedocumentoeletronico))
					{
						// The reply's Mensagem is only copied into the message text. Whether the
						// cancellation succeeded is judged from dtcancelamento on the database row
						// read below.
						RetornoWSDrateVio retornoWSDrateVio = solriRa.CancelarGerenciamentoRisco(pSequenciaGR, pJustificativa);
						using (gerenciamentoriscoRepositorio _gerenciamentoriscoRepositorio = new gerenciamentoriscoRepositorio(pTransacao.getContext()))
						{
							// Reads the row after the service call, through the same transaction
							// context, and takes the first match by sequencia or null.
							gerenciamentorisco gerenciamentorisco = _gerenciamentoriscoRepositorio.Get((gerenciamentorisco x) => x.sequencia == pSequenciaGR).ToList<gerenciamentorisco>().FirstOrDefault<gerenciamentorisco>();
							if (gerenciamentorisco == null)
							{
								// A missing row counts as a failure even if the service reply
								// reported success.
								str = "Gerenciamento de risco não encontrado.";
								retornoProcedimento.mensagem = str;
								plog.GravarLog(enuTipoLog.Warning, string.Concat(ToString(), ".processarCancelamentoGerenciamentoRisco"), str, null, (int?)159, (int?)null, (int?)null, (int?)null, (int?)null, (int?)null, (int?)null, (long?)pSequenciaGR, null, null);
							}
							else if (gerenciamentorisco.dtcancelamento.HasValue)
							{
								// A filled dtcancelamento is the only case that clears erro; the
								// origin document keys go into the Debug log.
								str = string.Concat(string.Format("Retorno do EDIWS método \"SolriRa.CancelarGerenciamentoRisco\" paramêtros({0},{1}): ", pSequenciaGR, pJustificativa), Environment.NewLine, retornoWSDrateVio.Mensagem);
								retornoProcedimento.mensagem = str;
								retornoProcedimento.erro = false;
								plog.GravarLog(enuTipoLog.Debug, string.Concat(ToString(), ".processarCancelamentoGerenciamentoRisco"), str, null, (int?)159, gerenciamentorisco.grupodocumentoorigem, gerenciamentorisco.empresadocumentoorigem, gerenciamentorisco.filialdocumentoorigem, gerenciamentorisco.unidadedocumentoorigem, (int?)null, (int?)null, (long?)pSequenciaGR, null, null);
							}
							else
							{
								// The row exists but still has no cancellation date, so the
								// service reply is returned as a failure and logged as a warning.
								str = string.Concat(string.Format("Retorno do EDIWS método \"SolriRa.CancelarGerenciamentoRisco\" paramêtros({0},{1}): ", pSequenciaGR, pJustificativa), Environment.NewLine, retornoWSDrateVio.Mensagem);
								retornoProcedimento.mensagem = str;
								plog.GravarLog(enuTipoLog.Warning, string.Concat(ToString(), ".processarCancelamentoGerenciamentoRisco"), str, null, (int?)159, gerenciamentorisco.grupodocumentoorigem, gerenciamentorisco.empresadocumentoorigem, gerenciamentorisco.filialdocumentoorigem, gerenciamentorisco.unidadedocumentoorigem, (int?)null, (int?)null, (long?)pSequenciaGR, null, null);
							}
						}
					}
					else
					{
						// No group or company parameters exist here, so the message takes them
						// from the configuration record.
						str = string.Format("Campo \"empresa_configuracao.chaveacessowebservicedocumentoeletronico\" não está preenchido grupo: {0}, empresa: {1}.", pEmpresa_configuracao.grupo, pEmpresa_configuracao.empresa);
						retornoProcedimento.mensagem = str;
						plog.GravarLog(enuTipoLog.Warning, string.Concat(ToString(), ".processarCancelamentoGerenciamentoRisco"), str, null, (int?)159, (int?)null, (int?)null, (int?)null, (int?)null, (int?)null, (int?)null, (long?)pSequenciaGR, null, null);
					}
				}
				catch (Exception exception)
				{
					string message = (exception.Message == null ? "" : exception.Message);
					string str1 = (exception.InnerException == null ? "" : exception.InnerException.ToString());
					string stackTrace = (exception.StackTrace == null ? "" : exception.StackTrace);
					string connectionString = Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString, @"(?i)(password|pwd)\s*=[^;]*", "$1=***");
					string url = solriRa.Url;
					EventoWindows.GravarEvento(ProcessamentoDocumentoEletronico.EventoWindowsLog, ProcessamentoDocumentoEletronico.EventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3};\r\n Url WebService: {4}", new object[] { message, str1, stackTrace, connectionString, url }), System.Diagnostics.EventLogEntryType.Error, null);
					str = string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}" + Environment.NewLine + " Url WebService: {3}.", new object[] { message, str1, stackTrace, url });
					retornoProcedimento.mensagem = str;
					plog.GravarLog(enuTipoLog.Error, string.Concat(ToString(), ".processarCancelamentoGerenciamentoRisco"), str, null, (int?)159, (int?)null, (int?)null, (int?)null, (int?)null, (int?)null, (int?)null, (long?)pSequenciaGR, null, null);
				}
			}
			finally
			{
				// Disposes the SolriRa proxy on every path, including a throw from the catch
				// block.
				solriRa.Dispose();
			}
			return retornoProcedimento;
		}

        /// <summary>
        /// Returns true when the lot has no earlier open manifest to report and false otherwise,
        /// including on any exception. Open manifests whose encerrarautomaticamente is 4 are
        /// switched to 1 and saved as a side effect.
        /// </summary>
        private bool EncerrarMDFeAnteriorEmAberto(documentoeletronicolote docEleLote, Transacao pTransacao, LogIncluir plog)
		{
			bool bRetorno;
			// Created outside the using blocks because both queries share it; the outer finally
			// disposes it.
			manifestoeletronicoRepositorio _manifestoeletronicoRepositorio = new manifestoeletronicoRepositorio(pTransacao.getContext());
			bool bVerificarAnterior = false;
			bool bEncerrarSeTiverAnteriorEmAberto = false;
			bool bExisteAnteriorEmAberto = false;
			string cMensagem = "";
			try
			{
				try
				{
					using (unidade_parametroRepositorio _unidadeParametroRepositorio = new unidade_parametroRepositorio(pTransacao.getContext()))
					{
						// Looks up the unit parameter by a composite key of the lot's group,
						// company, branch, unit and 142. With no row, the flag stays false and no
						// manifest is checked.
						unidade_parametro unidadeParametro = _unidadeParametroRepositorio.Find(new object[] { docEleLote.grupo, docEleLote.empresa, docEleLote.filial, docEleLote.unidade, 142 });
						if (unidadeParametro != null)
						{
							bEncerrarSeTiverAnteriorEmAberto = unidadeParametro.encerrarsetiveranterioremaberto == 1;
						}
					}
					// Loads every manifest of this lot with tipodocumento 142 into a list before
					// looping, so the updates made inside the loop do not change the sequence
					// being enumerated.
					using (List<manifestoeletronico>.Enumerator enumerator = _manifestoeletronicoRepositorio.Get((manifestoeletronico x) => (x.grupo == docEleLote.grupo && x.empresa == docEleLote.empresa && x.filial == docEleLote.filial && x.unidade == docEleLote.unidade && x.numerolotemdfe == docEleLote.numerolote && x.tipodocumento == 142)).ToList<manifestoeletronico>().GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							manifestoeletronico current = enumerator.Current;
							int? tipodocumentoorigem = current.tipodocumentoorigem;
							// Each half is true only for a non-null value equal to 23 or 71, so a
							// null tipodocumentoorigem never triggers the check.
							if ((tipodocumentoorigem.GetValueOrDefault() != 23 ? false : tipodocumentoorigem.HasValue) || (tipodocumentoorigem.GetValueOrDefault() != 71 ? false : tipodocumentoorigem.HasValue))
							{
								bVerificarAnterior = bEncerrarSeTiverAnteriorEmAberto;
							}
							else
							{
								bVerificarAnterior = false;
							}
							if (!bVerificarAnterior)
							{
								continue;
							}
							// Earlier candidates share group, company, branch, vehicle, emitter
							// type and loading and unloading country and UF, have situacaomdfe 3
							// and no cancellation date. They are ordered by dtinc so messages list
							// the oldest first. The unit is not part of the filter.
							foreach (manifestoeletronico manifestoeletronico in _manifestoeletronicoRepositorio.Get((manifestoeletronico x) => (x.grupo == current.grupo && x.empresa == current.empresa && x.filial == current.filial && x.veiculo == current.veiculo && x.tipoemitentemdfe == current.tipoemitentemdfe && x.paiscarregamento == current.paiscarregamento && x.ufcarregamento == current.ufcarregamento && x.paisdescarregamento == current.paisdescarregamento && x.ufdescarregamento == current.ufdescarregamento && x.situacaomdfe == (int?)3 && x.dtcancelamento == null)).OrderBy<manifestoeletronico, DateTime?>((manifestoeletronico x) => x.dtinc).ToList<manifestoeletronico>())
							{
								// cMensagem is never reset, so it accumulates across all
								// candidates and lot manifests, and each log entry repeats the
								// earlier texts separated by newlines.
								if (!string.IsNullOrEmpty(cMensagem))
								{
									cMensagem = string.Concat(cMensagem, Environment.NewLine);
								}
								// Value 4 is changed to 1 and saved; values 3 and 1 only add a
								// message; any other value adds nothing.
								if (manifestoeletronico.encerrarautomaticamente != 4)
								{
									if (manifestoeletronico.encerrarautomaticamente == 3)
									{
										cMensagem = string.Concat(cMensagem, string.Format("Manifesto eletrônico {0} chave de acesso {1} não foi encerrado, ocorreu um erro ao transmitir o encerramento do documento.", manifestoeletronico.numero, manifestoeletronico.chaveacessomdfe));
									}
									else if (manifestoeletronico.encerrarautomaticamente == 1)
									{
										cMensagem = string.Concat(cMensagem, string.Format("Manifesto eletrônico {0} chave de acesso {1} não foi encerrado, aguardando encerramento do documento.", manifestoeletronico.numero, manifestoeletronico.chaveacessomdfe));
									}
								}
								else
								{
									manifestoeletronico.encerrarautomaticamente = 1;
									// Only the encerrarautomaticamente column is updated, and
									// SaveAll persists it right away for each manifest rather than
									// once at the end.
									_manifestoeletronicoRepositorio.Atualizar(manifestoeletronico, new string[] { "encerrarautomaticamente" });
									_manifestoeletronicoRepositorio.SaveAll();
									cMensagem = string.Concat(cMensagem, string.Format("Manifesto eletrônico {0} chave de acesso {1} não foi encerrado, documento encaminhado para ser efetuado o encerramento automático.", manifestoeletronico.numero, manifestoeletronico.chaveacessomdfe));
								}
								// The log and the false result are skipped only while nothing has
								// been written to cMensagem.
								if (string.IsNullOrEmpty(cMensagem))
								{
									continue;
								}
								string cMensagemLog = string.Format("Existe MDF-e não encerrado com mesmo veículo, UF carregamento e UF descarregamento:{0}{1}", Environment.NewLine, cMensagem);
								plog.GravarLog(enuTipoLog.Warning, string.Concat(ToString(), ".EncerrarMDFeAnteriorEmAberto"), cMensagemLog, null, new int?(158), new int?(docEleLote.grupo), new int?(docEleLote.empresa), (int?)null, (int?)null, new int?(docEleLote.tipodocumento), null, new long?(docEleLote.numerolote), docEleLote.uf, null);
								// usuario.Value throws when the lot has no user; the catch below
								// then reports the error.
								plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Atencao, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.EncerraMDFeAnteriorEmAberto, ToString() + ".EncerrarMDFeAnteriorEmAberto", cMensagemLog, docEleLote.usuario.Value, new int?(158), new int?(docEleLote.grupo), new int?(docEleLote.empresa), new int?(docEleLote.filial), new int?(docEleLote.unidade), new int?(docEleLote.tipodocumento), null, new long?(docEleLote.numerolote), docEleLote.uf, null);
								// One reported manifest is enough for the method to return false.
								bExisteAnteriorEmAberto = true;
							}
						}
					}
					bRetorno = (!bExisteAnteriorEmAberto ? true : false);
				}
				catch (Exception exception)
				{
					// The exception object and the event-log names go to plog, which records the
					// error details.
					plog.GravarLog(enuTipoLog.Error, string.Concat(ToString(), ".EncerrarMDFeAnteriorEmAberto"), null, null, null, null, null, null, null, null, null, null, null, null, null, null, exception, ProcessamentoDocumentoEletronico.EventoWindowsLog, ProcessamentoDocumentoEletronico.EventoWindowsFonte);
					plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, 0, enuRotinaEmissaoAutomatica.EncerraMDFeAnteriorEmAberto, ToString() + ".EncerrarMDFeAnteriorEmAberto", exception, docEleLote.usuario.Value, new int?(158), new int?(docEleLote.grupo), new int?(docEleLote.empresa), new int?(docEleLote.filial), new int?(docEleLote.unidade), new int?(docEleLote.tipodocumento), null, new long?(docEleLote.numerolote), docEleLote.uf, null);
					// An error is reported as false, the same result as finding an open manifest,
					// so callers cannot tell the two apart from the return value.
					bRetorno = false;
				}
			}
			finally
			{
				_manifestoeletronicoRepositorio.Dispose();
			}
			return bRetorno;
		}

		/// <summary>
		/// Converts TempoMinuto into a TimeSpan of that many minutes, e.g. 15 gives 00:15:00. If
		/// construction throws, the error goes to the Windows event log and a zero TimeSpan is
		/// returned.
		/// </summary>
		private TimeSpan BuscaTempoPadrao(int TempoMinuto)
		{
			TimeSpan timeSpan = new TimeSpan();
			try
			{
				timeSpan = new TimeSpan(0, TempoMinuto, 0);
			}
			catch (Exception exception)
			{
				string message = (exception.Message == null ? "" : exception.Message);
				string str = (exception.InnerException == null ? "" : exception.InnerException.ToString());
				string stackTrace = (exception.StackTrace == null ? "" : exception.StackTrace);
				string connectionString = Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString, @"(?i)(password|pwd)\s*=[^;]*", "$1=***");
				EventoWindows.GravarEvento(ProcessamentoDocumentoEletronico.EventoWindowsLog, ProcessamentoDocumentoEletronico.EventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}", new object[] { message, str, stackTrace, connectionString }), System.Diagnostics.EventLogEntryType.Error, null);
			}
			return timeSpan;
		}

		/// <summary>
		/// Converts pTempoMinuto into minutes when pTipoIntervalo is 1 and into seconds for any
		/// other value. For example, (30, 1) gives 00:30:00 and (30, 2) gives 00:00:30. Despite its
		/// name, pTempoMinuto holds seconds in the second case.
		/// </summary>
		private TimeSpan BuscaTempoPadrao(int pTempoMinuto, int pTipoIntervalo)
		{
			TimeSpan timeSpan = new TimeSpan();
			try
			{
				if (pTipoIntervalo != 1)
				{
					timeSpan = new TimeSpan(0, 0, pTempoMinuto);
				}
				else
				{
					timeSpan = new TimeSpan(0, pTempoMinuto, 0);
				}
			}
			catch (Exception exception)
			{
				string str = (exception.Message == null ? "" : exception.Message);
				string innerException = (exception.InnerException == null ? "" : exception.InnerException.ToString());
				string stackTrace = (exception.StackTrace == null ? "" : exception.StackTrace);
				// Writes the same event-log text as the one-argument overload, including the
				// masked connection string, and leaves timeSpan at zero for the return.
				EventoWindows.GravarEvento(ProcessamentoDocumentoEletronico.EventoWindowsLog, ProcessamentoDocumentoEletronico.EventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}", new object[] { str, innerException, stackTrace, Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString, @"(?i)(password|pwd)\s*=[^;]*", "$1=***") }), System.Diagnostics.EventLogEntryType.Error, null);
			}
			return timeSpan;
		}
	}
}
