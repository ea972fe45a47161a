/*
 * Decides, for each queued automatic-document entry that comes from a coleta, whether a
 * programação de embarque or a redespacho may be generated, and either triggers generation or logs
 * why it was skipped. ProcessarProgramacaoEmbarque and ProcessarRedespacho run inside a Transacao
 * and LogIncluir supplied by the caller, so every repository and database function here shares
 * that transaction's context. An entry is blocked if a linked conhecimento with numero above
 * 1000000 exists (for embarque, also a nota fiscal de serviço), or if the repository reports an
 * unauthorized one; otherwise generation is delegated. ThreadRedespacho builds its own transaction
 * and log before calling ProcessarRedespacho.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Repositorio.Services.GerarDocumentoAutomatico
{
	/// <summary>
	/// Classe responsável por processar documentos automáticos
	/// </summary>
	public partial class GerarDocumentoAutomatico
	{
		/// <summary>
		/// Checks the entries in list order. The unauthorized-document queries run only after the
		/// numero test finds nothing. An empty list does nothing and logs nothing.
		/// </summary>
		public void ProcessarProgramacaoEmbarque(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico, Transacao pTransacao, LogIncluir plog)
		{
			// A single try wraps the whole loop. An exception on one entry ends processing of the
			// remaining entries, and it is logged once with only the grupo, empresa, filial and
			// unidade passed in, not the entry that failed.
			try
			{
				foreach (var gerardocaut in pGerarDocumentoAutomatico)
				{
					// Verifica se já gerou cte, nfs pra coleta, se gerou testa se já está autorizado para poder gerar a programação de embarque, também verifica se os documentos já foram impressos
					using (var gerardocaut_conhecimentoRepositorio = new gerardocumentoautomatico_conhecimentoRepositorio(pTransacao.getContext()))
					{
						// This repository shares the transaction context with the conhecimento one
						// but sits outside a using block; it is disposed explicitly at the end of
						// the iteration.
						var gerardocaut_notafiscalservicoRepositorio = new gerardocumentoautomatico_notafiscalservicoRepositorio(pTransacao.getContext());

						// FirstOrDefault over the filtered Get: any conhecimento for this
						// sequencia with numero greater than 1000000 makes the result non-null and
						// sends the entry to the else branch.
						var gerardocumentoautomatico_conhecimento = gerardocaut_conhecimentoRepositorio.Get(x => x.sequencia == gerardocaut.sequencia && x.numero > 1000000).FirstOrDefault();
						// Same test for notas fiscais de serviço; either match alone is enough to
						// block the entry.
						var gerardocumentoautomatico_notafiscalservico = gerardocaut_notafiscalservicoRepositorio.Get(x => x.sequencia == gerardocaut.sequencia && x.numero > 1000000).FirstOrDefault();

						// Both null is the only way forward. For example, a conhecimento numbered
						// 1000001 with no nota still skips generation and logs the 'não estão
						// impressos' message.
						if (gerardocumentoautomatico_conhecimento == null && gerardocumentoautomatico_notafiscalservico == null)
						{
							// Second gate: these repository queries return unauthorized documents
							// for this sequencia, and a non-null first row from either one blocks
							// generation.
							var gerardocumentoautomatico_conhecimento_NaoAutorizado = gerardocaut_conhecimentoRepositorio.ConhecimentoNaoAutorizado(gerardocaut.sequencia).FirstOrDefault();
							var gerardocumentoautomatico_notafiscalservico_NaoAutorizado = gerardocaut_notafiscalservicoRepositorio.NotaFiscalServicoNaoAutorizado(gerardocaut.sequencia).FirstOrDefault();

							if (gerardocumentoautomatico_conhecimento_NaoAutorizado == null && gerardocumentoautomatico_notafiscalservico_NaoAutorizado == null)
							{
								// Both gates passed, so the database function is called within the
								// same transaction.
								GerarProgramacaoEmbarqueApartirColeta(gerardocaut, pTransacao, plog);
							}
							else
							{
								// The message is keyed by the coleta numero and goes, with the
								// same text, to both the general log and the automatic-document
								// log below.
								var msg = string.Format("Coleta número: {0}, Mensagem: Não é possível gerar a programação de embarque automaticamente pois existem documentos eletrônicos gerados a partir desta coleta que não estão autorizados.", gerardocaut.numero);

								// Operation-level entry tagged with the Coleta service code and
								// the entry's identifiers, so it can be traced back to the coleta.
								plog.GravarLog(
									enuTipoLog.Operacao
									, ToString() + ".ProcessarProgramacaoEmbarque"
									, msg
									, null
									, (int)enuDocumentoAutomatico.Coleta      // Codigo Servico
									, gerardocaut.grupo                                // Grupo
									, gerardocaut.empresa                              // Empresa
									, gerardocaut.filial                               // Filial
									, gerardocaut.unidade                              // Unidade
									, gerardocaut.diferenciadornumero                  // Diferenciado do numero
									, gerardocaut.serie                                // Série
									, gerardocaut.numero
									, null
									, null
									, null
									, gerardocaut.sequencia                            // Sequência
									, null
									, null
									, null
								);

								// Recorded as Atencao under the GeraProgramacaoEmbarqueColeta
								// routine, using the entry's own tipodocumento rather than the
								// Coleta constant used just above.
								plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Atencao, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GeraProgramacaoEmbarqueColeta, ToString() + ".ProcessarProgramacaoEmbarque", msg, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null);
							}
						}
						else
						{
							// Reached when a document numbered above 1000000 exists; this branch
							// skips the unauthorized check entirely.
							var msg = string.Format("Coleta número: {0}, Mensagem: Não é possível gerar a programação de embarque automaticamente pois existem documentos gerados a partir desta coleta que não estão impressos.", gerardocaut.numero);

							plog.GravarLog(
								enuTipoLog.Operacao
								, ToString() + ".ProcessarProgramacaoEmbarque"
								, msg
								, null
								, (int)enuDocumentoAutomatico.Coleta      // Codigo Servico
								, gerardocaut.grupo                                // Grupo
								, gerardocaut.empresa                              // Empresa
								, gerardocaut.filial                               // Filial
								, gerardocaut.unidade                              // Unidade
								, gerardocaut.diferenciadornumero                  // Diferenciado do numero
								, gerardocaut.serie                                // Série
								, gerardocaut.numero
								, null
								, null
								, null
								, gerardocaut.sequencia                            // Sequência
								, null
								, null
								, null
							);

							// Same dual logging as the unauthorized branch, also at Atencao level.
							plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Atencao, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GeraProgramacaoEmbarqueColeta, ToString() + ".ProcessarProgramacaoEmbarque", msg, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null);
						}

						// Disposes the nota fiscal repository before the enclosing using disposes
						// the conhecimento one.
						gerardocaut_notafiscalservicoRepositorio.Dispose();
					}
				}
			}
			catch (Exception ex)
			{
				// The Erro entry carries the exception plus the Windows event log name and source,
				// with no per-entry identifiers.
				plog.GravarLog(
					enuTipoLog.Erro
					, ToString() + ".ProcessarProgramacaoEmbarque"
					, null
					, null
					, null
					, pGrupo
					, pEmpresa
					, pFilial
					, pUnidade
					, null
					, null
					, null
					, null
					, null
					, null
					, null
					, ex
					, EventoWindowsLog
					, EventoWindowsFonte
				);
			}
		}

		/// <summary>
		/// Calls fnc_gerardocumentoautomatico_processar_programacaoembarque for one entry and logs
		/// the outcome. Exceptions are caught and logged per entry, so ProcessarProgramacaoEmbarque
		/// continues with the next entry.
		/// </summary>
		private void GerarProgramacaoEmbarqueApartirColeta(gerardocumentoautomatico gerardocaut, Transacao pTransacao, LogIncluir plog)
		{
			try
			{
				// The arguments are the issuing user code and the entry's sequencia. The result
				// carries erro, mensagem and, when a programação was created, its grupo, empresa,
				// diferenciador and numero.
				var retorno = new DAL.Funcoes.fnc_gerardocumentoautomatico_processar_programacaoembarqueFuncao(pTransacao.getContext()).Executar(gerardocaut.usuariocodigoemissor, gerardocaut.sequencia);

				// When retorno.erro is true, nothing is logged here.
				if (!retorno.erro)
				{
					// Sem erro
					if (retorno.numeroprogramacaoembarque != null)
					{
						// The message records the function name, its two arguments and, on a new
						// line, the function's own mensagem.
						var msg = string.Format("Retorno método \"fnc_gerardocumentoautomatico_processar_programacaoembarque\" paramêtros({0},{1}): ", gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + retorno.mensagem;

						// A programação was created, so the log points at the new document:
						// ProgramacaoEmbarque service code, grupo and empresa from the result,
						// null filial and unidade, serie fixed at 0, and the returned numero.
						plog.GravarLog(
							enuTipoLog.Operacao
							, ToString() + ".GerarProgramacaoEmbarqueApartirColeta"
							, msg
							, null
							, (int)enuDocumentoAutomatico.ProgramacaoEmbarque // Codigo Servico
							, retorno.grupo                             // Grupo
							, retorno.empresa                           // Empresa
							, null                                      // Filial
							, null                                      // Unidade
							, retorno.diferenciadorprogramacaoembarque  // Diferenciado do numero
							, 0                                         // Série
							, retorno.numeroprogramacaoembarque         // Número 
							, null
							, null
							, null
							, gerardocaut.sequencia                     // Sequência
							, null
							, null
							, null
						);

						// The automatic-document log mirrors those identifiers and links back to
						// the source entry by sequencia.
						plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GeraProgramacaoEmbarqueColeta, ToString() + ".GerarProgramacaoEmbarqueApartirColeta", msg, gerardocaut.usuariocodigoemissor, (int)enuDocumentoAutomatico.ProgramacaoEmbarque, retorno.grupo, retorno.empresa, null, null, retorno.diferenciadorprogramacaoembarque, 0, retorno.numeroprogramacaoembarque, null, null);
					}
					else
					{
						// numeroprogramacaoembarque is null: the function ran without error but
						// produced no programação, so only its mensagem explains why.
						var msg = string.Format("Retorno método \"fnc_gerardocumentoautomatico_processar_programacaoembarque\" paramêtros({0},{1}): ", gerardocaut.usuariocodigoemissor, gerardocaut.sequencia) + Environment.NewLine + retorno.mensagem;

						// With no new document, the identifiers fall back to the source entry's
						// own tipodocumento, grupo, empresa, filial, unidade, serie and numero.
						plog.GravarLog(
							enuTipoLog.Operacao
							, ToString() + ".GerarProgramacaoEmbarqueApartirColeta"
							, msg
							, null
							, gerardocaut.tipodocumento                 // Codigo Servico
							, gerardocaut.grupo                         // Grupo
							, gerardocaut.empresa                       // Empresa
							, gerardocaut.filial                        // Filial
							, gerardocaut.unidade                       // Unidade
							, gerardocaut.diferenciadornumero           // Diferenciado do numero
							, gerardocaut.serie                         // Série
							, gerardocaut.numero                        // Número 
							, null
							, null
							, null
							, gerardocaut.sequencia                     // Sequência
							, null
							, null
							, null
						);

						// Same fallback identifiers in the automatic-document log.
						plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GeraProgramacaoEmbarqueColeta, ToString() + ".GerarProgramacaoEmbarqueApartirColeta", msg, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null);
					}
				}
			}
			catch (Exception ex)
			{
				// The exception path logs against the source entry's identifiers, including
				// sequencia, and targets the Windows event log name and source.
				plog.GravarLog(
					enuTipoLog.Erro
					, ToString() + ".GerarProgramacaoEmbarqueApartirColeta"
					, null
					, null
					, gerardocaut.tipodocumento                                // Codigo Servico
					, gerardocaut.grupo                                        // Grupo
					, gerardocaut.empresa                                      // Empresa
					, gerardocaut.filial                                       // Filial
					, gerardocaut.unidade                                      // Unidade
					, gerardocaut.diferenciadornumero                          // Diferenciado do numero
					, gerardocaut.serie                                        // Série
					, gerardocaut.numero
					, null
					, null
					, null
					, gerardocaut.sequencia                                    // Sequência
					, ex
					, EventoWindowsLog
					, EventoWindowsFonte
				);

				// Passes the exception object itself, instead of a message string, to
				// GravarLogDocumentoAutomatico.
				plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Error, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GeraProgramacaoEmbarqueColeta, ToString() + ".GerarProgramacaoEmbarqueApartirColeta", ex, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null);
			}
		}

		/// <summary>
		/// Standalone entry point for redespacho: it owns a Transacao and LogIncluir for the
		/// duration of one ProcessarRedespacho call.
		/// </summary>
		private void ThreadRedespacho(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico)
		{
			try
			{
				// The using block disposes the transaction once ProcessarRedespacho returns or
				// throws.
				using (var tr = new Transacao())
				{
					// The log writer is bound to the new transaction's context with the FensaBex
					// service code.
					var plog = new LogIncluir(enuCodigoServico.FensaBex, EventoWindowsLog, EventoWindowsFonte, tr.getContext());

					// Registers the log's GravaLog with the transaction as its procedure log. This
					// must follow the creation of plog, since it passes one of plog's methods.
					tr.SetProcedureLog(plog.GravaLog);

					// ProcessarRedespacho catches its own exceptions, so the outer catch below
					// mostly sees failures from creating the transaction or the log.
					ProcessarRedespacho(pGrupo, pEmpresa, pFilial, pUnidade, pGerarDocumentoAutomatico, tr, plog);
				}
			}
			catch (Exception ex)
			{
				// No LogIncluir is certain to exist at this point, so the failure goes straight to
				// the Windows event log as an Error entry.
				EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
			}
		}

		/// <summary>
		/// Processa redespacho
		/// </summary>
		public void ProcessarRedespacho(int pGrupo, int pEmpresa, int? pFilial, int? pUnidade, List<gerardocumentoautomatico> pGerarDocumentoAutomatico, Transacao pTransacao, LogIncluir plog)
		{
			// As with programação de embarque, one try covers the whole loop, so the first
			// exception stops the remaining entries.
			try
			{
				// Repository opened on the shared context for the whole loop and disposed after
				// it.
				using (var gerardocaut_Repositorio = new gerardocumentoautomaticoRepositorio(pTransacao.getContext()))
				{
					// Each entry gets a fresh conhecimento repository on the same context,
					// disposed at the end of its iteration.
					foreach (var gerardocaut in pGerarDocumentoAutomatico)
					{
						// Verifica se já gerou cte, nfs pra coleta, se gerou testa se já está autorizado para poder gerar o redespacho
						using (var gerardocaut_conhecimentoRepositorio = new gerardocumentoautomatico_conhecimentoRepositorio(pTransacao.getContext()))
						{
							// Only conhecimentos are checked for redespacho; notas fiscais de
							// serviço do not block it, unlike programação de embarque.
							var gerardocumentoautomatico_conhecimento = gerardocaut_conhecimentoRepositorio.Get(x => x.sequencia == gerardocaut.sequencia && x.numero > 1000000).FirstOrDefault();
							if (gerardocumentoautomatico_conhecimento == null)
							{
								// Second gate, consulted only when no conhecimento with numero
								// above 1000000 was found.
								var gerardocumentoautomatico_conhecimento_NaoAutorizado = gerardocaut_conhecimentoRepositorio.ConhecimentoNaoAutorizado(gerardocaut.sequencia).FirstOrDefault();
								if (gerardocumentoautomatico_conhecimento_NaoAutorizado == null)
								{
									// Both gates passed; generation of the redespacho for this
									// entry is delegated within the same transaction.
									GerarRedespachoApartirColeta(gerardocaut, pTransacao, plog);
								}
								else
								{
									// Message keyed by the coleta numero, reused for both log
									// calls below.
									var msg = string.Format("Coleta número: {0}, Mensagem: Não é possível gerar o redespacho automaticamente pois existem documentos eletrônicos gerados a partir desta coleta que não estão autorizados.", gerardocaut.numero);
									// Unlike the programação de embarque branches, this entry uses
									// the entry's tipodocumento as the service code rather than
									// the Coleta constant.
									plog.GravarLog(
										enuTipoLog.Operacao
										, ToString() + ".ProcessarRedespacho"
										, msg
										, null
										, gerardocaut.tipodocumento                         // Codigo Servico
										, gerardocaut.grupo                                 // Grupo
										, gerardocaut.empresa                               // Empresa
										, gerardocaut.filial                                // Filial
										, gerardocaut.unidade                               // Unidade
										, gerardocaut.diferenciadornumero                   // Diferenciado do numero
										, gerardocaut.serie                                 // Série
										, gerardocaut.numero
										, null
										, null
										, null
										, gerardocaut.sequencia                             // Sequência
										, null
										, null
										, null
									);

									// Warning-level entry under the GeraRedespachoColeta routine
									// with the entry's identifiers.
									plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Atencao, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GeraRedespachoColeta, ToString() + ".ProcessarRedespacho", msg, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null);
								}
							}
							else
							{
								// Blocking branch for a conhecimento numbered above 1000000; the
								// message refers to conhecimentos specifically.
								var msg = string.Format("Coleta número: {0}, Mensagem: Não é possível gerar o redespacho automaticamente pois existem conhecimentos gerados a partir desta coleta que não estão impressos.", gerardocaut.numero);
								// Here the Coleta constant is the service code, as in the
								// programação de embarque branches.
								plog.GravarLog(
									enuTipoLog.Operacao
									, ToString() + ".ProcessarRedespacho"
									, msg
									, null
									, (int)enuDocumentoAutomatico.Coleta           // Codigo Servico
									, gerardocaut.grupo                                 // Grupo
									, gerardocaut.empresa                               // Empresa
									, gerardocaut.filial                                // Filial
									, gerardocaut.unidade                               // Unidade
									, gerardocaut.diferenciadornumero                   // Diferenciado do numero
									, gerardocaut.serie                                 // Série
									, gerardocaut.numero
									, null
									, null
									, null
									, gerardocaut.sequencia                             // Sequência
									, null
									, null
									, null
								);

								// Same Atencao level and routine as the unauthorized branch.
								plog.GravarLogDocumentoAutomatico((int)enuLogProcesso.Atencao, ParametroSistema.CodigoServico, gerardocaut.sequencia, enuRotinaEmissaoAutomatica.GeraRedespachoColeta, ToString() + ".ProcessarRedespacho", msg, gerardocaut.usuariocodigoemissor, gerardocaut.tipodocumento, gerardocaut.grupo, gerardocaut.empresa, gerardocaut.filial, gerardocaut.unidade, gerardocaut.diferenciadornumero, gerardocaut.serie, gerardocaut.numero, null, null);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Logs the exception with only the grupo, empresa, filial and unidade passed in,
				// plus the Windows event log name and source.
				plog.GravarLog(
					enuTipoLog.Erro
					, ToString() + ".ProcessarRedespacho"
					, null
					, null
					, null
					, pGrupo
					, pEmpresa
					, pFilial
					, pUnidade
					, null
					, null
					, null
					, null
					, null
					, null
					, null
					, ex
					, EventoWindowsLog
					, EventoWindowsFonte
				);
			}
		}
	}
}
