/*
 * Builds the HTML body and the subject of notification emails for one document type and email
 * purpose, both fixed at construction. When a Conteudoemail_configuracao row exists for that pair,
 * its database repository does the substitution. Otherwise a template file is chosen by type,
 * purpose and, for correction letters, the corrected document type. The file is read once into
 * conteudoTemplate and reused by every later call on the same instance. Each public method stores
 * the given BancoContexto in Ctx before the configuration lookup needs it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.Services.AvaProc
{
	public class TemplateHTML
	{
		/// <summary>
		/// Tokens are replaced in this order, and only if they also have an entry in the calling
		/// method's dictionary; tokens such as {site} get no value in these methods and stay in the
		/// text.
		/// </summary>
		private readonly List<string> ListaMacros = new List<string> { "{site}"
			, "{sitecte}"
			, "{sitexml}"
			, "{EmailContato}"
			, "{Numero}"
			, "{Vencimento}"
			, "{Nickname}"

			, "{NumerodaNota}"
			, "{RazaoSocialFilialEmissora}"
			, "{CNPJFilialEmissora}"
			, "{ChaveAcesso}"
			, "{RazaoSocialRemetente}"
			, "{RazaoSocialDestinatario}"
			, "{RazaoSocialTomador}"
			, "{tipodocumentoCCe}"
			, "{NumeroDocumentoCCe}"
			, "{ChaveAcessoOrigem}"
			, "{NumeroSequenciaOrigem}"
			, "{TextoEmail}" };

		/// <summary>
		/// Every public method sets this before Conteudoemail_Configuracao is read, because the
		/// lookup builds its repository from it.
		/// </summary>
		private BancoContexto Ctx { get; set; }

		private Repositorio.Entidades.Repositorios.Conteudoemail_configuracao conteudoemail_configuracao = null;

		/// <summary>
		/// Queries on demand and caches the first match. Since tipodocumento and finalidadeEmail
		/// are set only in the constructor, a row once found is reused. A null result is not
		/// cached, so every access repeats the query.
		/// </summary>
		private Repositorio.Entidades.Repositorios.Conteudoemail_configuracao Conteudoemail_Configuracao
		{
			get
			{
				if (conteudoemail_configuracao == null
					|| conteudoemail_configuracao.tipodocumento != tipodocumento
					|| conteudoemail_configuracao.idconteudoemailfinalidade != finalidadeEmail)
				{
					conteudoemail_configuracao = new Repositorio.DAL.Repositorios.Conteudoemail_configuracao(Ctx).BuscarPorTipoDocumentoFinalidade(tipodocumento, finalidadeEmail).FirstOrDefault();
				}

				return conteudoemail_configuracao;
			}
		}

		private int tipodocumento, finalidadeEmail;
		/// <summary>
		/// Read only when tipodocumento is 59. The two-argument constructor stores 0, which matches
		/// no template until SubstituirMacros or TituloSubstituirMacros copy tipodocumentoCCe into
		/// it.
		/// </summary>
		private int? tipodocumentoCorrecao = null;
		/// <summary>
		/// Once non-empty it is never reloaded, so an instance keeps the first template it read.
		/// </summary>
		private string conteudoTemplate = null;

		public TemplateHTML(int pTipoDocumento, int pFinalidadeEmail) : this(pTipoDocumento, pFinalidadeEmail, 0) { }
		public TemplateHTML(int pTipoDocumento, int pFinalidadeEmail, int pTipoDocumentoCorrecao)
		{
			this.tipodocumento = pTipoDocumento;
			this.finalidadeEmail = pFinalidadeEmail;
			this.tipodocumentoCorrecao = pTipoDocumentoCorrecao;
		}

		/// <summary>
		/// Returns the configuration's conteudoemail when a row exists, without filling
		/// conteudoTemplate. Otherwise it returns the text of a file from the base directory's mail
		/// folder, or from the matching parameter path when DrateVioArquivoEspecificarCaminho is
		/// true. For example, type 12 with purpose 4 and the flag false reads mail/nf-e.html.
		/// </summary>
		public String CarregarTemplateHTML(BancoContexto ctx, Repositorio.Services.Maintenance.AvaProc ParametroSistema)
		{
			string caminhoTemplate = null;

			this.Ctx = ctx;

			//-- arquivo html
			if (Conteudoemail_Configuracao != null)
			{
				caminhoTemplate = Conteudoemail_Configuracao.conteudoemail;
			}
			else
			{
				// For type 6, purposes 1, 4 and 6 pick the main template and 2 or 7 the
				// cancellation one. For types 10, 12 and 142, purposes 1 and 4 pick the main
				// template and 2 the cancellation one. Any other combination returns null.
				String diretorio = AppDomain.CurrentDomain.BaseDirectory;

				//-- CTe
				if (tipodocumento == 6)
				{
					//-- CTe
					if (finalidadeEmail == 1
						|| finalidadeEmail == 4
						|| finalidadeEmail == 6)
					{
						caminhoTemplate =
							CarregarTemplateHTML("DrateVio.ArquivoModeloCTe"
							, (!ParametroSistema.DrateVioArquivoEspecificarCaminho) ? Path.Combine(diretorio, "mail/ct-e.html") : ParametroSistema.DrateVioArquivoModeloCTe);
					}
					else
					{
						//-- evento cancelamento CTe
						if (finalidadeEmail == 2 || finalidadeEmail == 7)
						{
							caminhoTemplate =
								CarregarTemplateHTML("DrateVio.ArquivoModeloCancelamentoCTe"
								, (!ParametroSistema.DrateVioArquivoEspecificarCaminho) ? Path.Combine(diretorio, "mail/canc_ct-e.html") : ParametroSistema.DrateVioArquivoModeloCancelamentoCTe);
						}
					}
				}
				else
				{
					//-- NFSe
					if (tipodocumento == 10)
					{
						if (finalidadeEmail == 1
							|| finalidadeEmail == 4)
						{
							caminhoTemplate =
								CarregarTemplateHTML("DrateVio.ArquivoModeloNFSe"
								, (!ParametroSistema.DrateVioArquivoEspecificarCaminho) ? Path.Combine(diretorio, "mail/nfs-e.html") : ParametroSistema.DrateVioArquivoModeloNFSe);
						}
						else
						{
							if (finalidadeEmail == 2)
							{
								caminhoTemplate =
									CarregarTemplateHTML("DrateVio.ArquivoModeloCancelamentoNFSe"
									, (!ParametroSistema.DrateVioArquivoEspecificarCaminho) ? Path.Combine(diretorio, "mail/canc_nfs-e.html") : ParametroSistema.DrateVioArquivoModeloCancelamentoNFSe);
							}
						}
					}
					else
					{
						//--NFe
						if (tipodocumento == 12)
						{
							if (finalidadeEmail == 1
								|| finalidadeEmail == 4)
							{
								caminhoTemplate =
									CarregarTemplateHTML("DrateVio.ArquivoModeloNFe"
									, (!ParametroSistema.DrateVioArquivoEspecificarCaminho) ? Path.Combine(diretorio, "mail/nf-e.html") : ParametroSistema.DrateVioArquivoModeloNFe);
							}
							else
							{
								//-- evento cancelamento NFe
								if (finalidadeEmail == 2)
								{
									caminhoTemplate =
										CarregarTemplateHTML("DrateVio.ArquivoModeloCancelamentoNFe"
										, (!ParametroSistema.DrateVioArquivoEspecificarCaminho) ? Path.Combine(diretorio, "mail/canc_nf-e.html") : ParametroSistema.DrateVioArquivoModeloCancelamentoNFe);
								}
							}

						}
						else
						{
							//--Evento - Carta de Correção
							if (tipodocumento == 59)
							{
								// Type 59 picks its event file by tipodocumentoCorrecao, so that
								// value must already hold the document's tipodocumentoCCe; a value
								// other than 12 or 6 gives null.
								if (finalidadeEmail == 1
									|| finalidadeEmail == 4)
								{
									//--CCe - NFe
									if (tipodocumentoCorrecao == 12)
									{
										caminhoTemplate =
											CarregarTemplateHTML("DrateVio.ArquivoModeloEventoNFe"
											, (!ParametroSistema.DrateVioArquivoEspecificarCaminho) ? Path.Combine(diretorio, "mail/evento_nf-e.html") : ParametroSistema.DrateVioArquivoModeloEventoNFe);
									}
									else
									{
										//--CCe - CTe
										if (tipodocumentoCorrecao == 6)
										{
											caminhoTemplate =
												CarregarTemplateHTML("DrateVio.ArquivoModeloEventoCTe"
												, (!ParametroSistema.DrateVioArquivoEspecificarCaminho) ? Path.Combine(diretorio, "mail/evento_ct-e.html") : ParametroSistema.DrateVioArquivoModeloEventoCTe);
										}
									}
								}
							}
							else
							{
								//-- 142 MDFe
								if (tipodocumento == 142)
								{
									if (finalidadeEmail == 1 || finalidadeEmail == 4)
									{
										caminhoTemplate =
												CarregarTemplateHTML("DrateVio.ArquivoModeloMDFe"
												, (!ParametroSistema.DrateVioArquivoEspecificarCaminho) ? Path.Combine(diretorio, "mail/mdf-e.html") : ParametroSistema.DrateVioArquivoModeloMDFe);
									}
									else
									{
										if (finalidadeEmail == 2)
										{
											caminhoTemplate =
												CarregarTemplateHTML("DrateVio.ArquivoModeloCancelamentoMDFe"
												, (!ParametroSistema.DrateVioArquivoEspecificarCaminho) ? Path.Combine(diretorio, "mail/canc_mdf-e.html") : ParametroSistema.DrateVioArquivoModeloCancelamentoMDFe);
										}
									}
								}
							}
						}
					}
				}
			}

			return caminhoTemplate;
		}

		/// <summary>
		/// Reads the whole file into conteudoTemplate and returns it; a missing file makes the
		/// StreamReader constructor throw and leaves the cache unchanged.
		/// </summary>
		public String CarregarTemplateHTML(string pNomeParamModelo, string pCaminhoTemplate)
		{
			using (StreamReader sr = new StreamReader(pCaminhoTemplate))
			{
				this.conteudoTemplate = sr.ReadToEnd();
				sr.Close();
			}

			return this.conteudoTemplate;
		}

		public string SubstituirMacros(BancoContexto ctx, fnc_avaproc_filaemail documento, Repositorio.Services.Maintenance.AvaProc ParametroSistema)
		{
			this.Ctx = ctx;
			string html = "";

			if (Conteudoemail_Configuracao != null)
			{
				// The repository receives the type, the purpose and the document fields below, and
				// returns the finished HTML.
				html = new Repositorio.DAL.Repositorios.Conteudoemail_configuracao(Ctx).SubstituiVariaveisConteudo(tipodocumento
					, finalidadeEmail
					, documento.Grupo
					, documento.Empresa
					, documento.Filial
					, documento.Unidade
					, documento.DiferenciadorNumero
					, documento.Serie
					, documento.NumeroSequencia
					, documento.CnpjCpfCodigoEmissor);
			}
			else
			{
				var _macros = new Dictionary<string, string>();

				//-- populando as macros de acordo com a lista _macros
				_macros["{NumerodaNota}"] = Convert.ToString(documento.NumeroSequencia);
				_macros["{RazaoSocialFilialEmissora}"] = string.IsNullOrEmpty(documento.FilialRazaoSocial) ? "" : documento.FilialRazaoSocial;
				_macros["{CNPJFilialEmissora}"] = string.IsNullOrEmpty(documento.CnpjCpfCodigoEmissor) ? "" : documento.CnpjCpfCodigoEmissor;
				_macros["{ChaveAcesso}"] = string.IsNullOrEmpty(documento.ChaveAcesso) ? "" : documento.ChaveAcesso;
				_macros["{RazaoSocialRemetente}"] = string.IsNullOrEmpty(documento.RemetenteRazaoSocial) ? "" : documento.RemetenteRazaoSocial;
				_macros["{RazaoSocialDestinatario}"] = string.IsNullOrEmpty(documento.DestinatarioRazaoSocial) ? "" : documento.DestinatarioRazaoSocial;
				_macros["{RazaoSocialTomador}"] = string.IsNullOrEmpty(documento.TomadorRazaoSocial) ? "" : documento.TomadorRazaoSocial;
				_macros["{tipodocumentoCCe}"] = AvaProc.SiglaDocumento(documento.tipodocumentoCCe);
				_macros["{NumeroDocumentoCCe}"] = Convert.ToString(documento.NumeroDocumentoCCe);
				_macros["{ChaveAcessoOrigem}"] = string.IsNullOrEmpty(documento.ChaveAcessoOrigem) ? "" : documento.ChaveAcessoOrigem;
				_macros["{NumeroSequenciaOrigem}"] = Convert.ToString(documento.NumeroSequenciaOrigem);

				// Must be set before the template is first loaded, because a type 59 document
				// picks its event file by this value; once conteudoTemplate is cached, later
				// documents do not change the file.
				tipodocumentoCorrecao = documento.tipodocumentoCCe;


				if (string.IsNullOrEmpty(conteudoTemplate))
				{
					CarregarTemplateHTML(Ctx, ParametroSistema);
				}

				html = conteudoTemplate;
				foreach (var macro in ListaMacros)
				{
					if (_macros.ContainsKey(macro))
					{
						// Regex.Escape makes the braces literal and IgnoreCase matches any casing;
						// a template containing {numerodanota} with NumeroSequencia 123 gets 123
						// in place of the token.
						html = Regex.Replace(html, Regex.Escape(macro), _macros[macro], RegexOptions.IgnoreCase);
					}
				}
			}

			return html;
		}



		public string SubstituirMacros(ediautomatico ediaut, Repositorio.Services.Maintenance.MelbeLixAutomatico ParametroSistema)
		{
			// RichTextBox turns the RTF in textoemail into plain text; the newlines then become
			// <br /> so the line breaks show in the HTML body.
			System.Windows.Forms.RichTextBox r = new System.Windows.Forms.RichTextBox();
			r.Rtf = ediaut.textoemail;


			var _macros = new Dictionary<string, string>();

			//-- populando as macros de acordo com a lista _macros

			_macros["{TextoEmail}"] = Convert.ToString(r.Text.Replace("\n", "<br />"));
			String diretorio = AppDomain.CurrentDomain.BaseDirectory;
			string caminhoTemplate = Path.Combine(diretorio, "mail/MelbeLixSvc.html");

			// The file is read only when nothing is cached, so an instance that already loaded a
			// document template keeps using that one.
			if (string.IsNullOrEmpty(conteudoTemplate))
			{
				CarregarTemplateHTML("MelbeLixSvc", caminhoTemplate);
			}

			string html = conteudoTemplate;

			foreach (var macro in ListaMacros)
			{
				if (_macros.ContainsKey(macro))
				{
					html = Regex.Replace(html, Regex.Escape(macro), _macros[macro], RegexOptions.IgnoreCase);
				}

			}

			return html;
		}

		/// <summary>
		/// Builds the subject the same way as the body: through the configuration's repository when
		/// a row exists, otherwise from the template's &lt;title&gt; with the same macros.
		/// </summary>
		public string TituloSubstituirMacros(BancoContexto ctx, fnc_avaproc_filaemail documento, Repositorio.Services.Maintenance.AvaProc ParametroSistema)
		{
			this.Ctx = ctx;
			string assunto = "";

			if (Conteudoemail_Configuracao != null)
			{
				assunto = new Repositorio.DAL.Repositorios.Conteudoemail_configuracao(Ctx).SubstituiVariaveisAssunto(tipodocumento
					, finalidadeEmail
					, documento.Grupo
					, documento.Empresa
					, documento.Filial
					, documento.Unidade
					, documento.DiferenciadorNumero
					, documento.Serie
					, documento.NumeroSequencia
					, documento.CnpjCpfCodigoEmissor);
			}
			else
			{
				var _macros = new Dictionary<string, string>();

				//-- populando as macros de acordo com a lista _macros
				_macros["{NumerodaNota}"] = Convert.ToString(documento.NumeroSequencia);
				_macros["{RazaoSocialFilialEmissora}"] = string.IsNullOrEmpty(documento.FilialRazaoSocial) ? "" : documento.FilialRazaoSocial;
				_macros["{CNPJFilialEmissora}"] = string.IsNullOrEmpty(documento.CnpjCpfCodigoEmissor) ? "" : documento.CnpjCpfCodigoEmissor;
				_macros["{ChaveAcesso}"] = string.IsNullOrEmpty(documento.ChaveAcesso) ? "" : documento.ChaveAcesso;
				_macros["{RazaoSocialRemetente}"] = string.IsNullOrEmpty(documento.RemetenteRazaoSocial) ? "" : documento.RemetenteRazaoSocial;
				_macros["{RazaoSocialDestinatario}"] = string.IsNullOrEmpty(documento.DestinatarioRazaoSocial) ? "" : documento.DestinatarioRazaoSocial;
				_macros["{RazaoSocialTomador}"] = string.IsNullOrEmpty(documento.TomadorRazaoSocial) ? "" : documento.TomadorRazaoSocial;
				_macros["{tipodocumentoCCe}"] = AvaProc.SiglaDocumento(documento.tipodocumentoCCe);
				_macros["{NumeroDocumentoCCe}"] = Convert.ToString(documento.NumeroDocumentoCCe);
				_macros["{ChaveAcessoOrigem}"] = string.IsNullOrEmpty(documento.ChaveAcessoOrigem) ? "" : documento.ChaveAcessoOrigem;
				_macros["{NumeroSequenciaOrigem}"] = Convert.ToString(documento.NumeroSequenciaOrigem);

				tipodocumentoCorrecao = documento.tipodocumentoCCe;


				if (string.IsNullOrEmpty(conteudoTemplate))
				{
					CarregarTemplateHTML(Ctx, ParametroSistema);
				}

				// The lazy group stops at the first </title>. Without RegexOptions.Singleline '.'
				// does not match a newline, so a title split across lines is not found and the
				// fallback subject is used.
				var regEx = new Regex("<title>(?<titulo>.*?)</title>", RegexOptions.IgnoreCase);
				var match = regEx.Match(conteudoTemplate);

				if (match.Success)
				{
					assunto = match.Groups["titulo"].Value;
				}

				if (string.IsNullOrEmpty(assunto))
				{
					// For a correction letter (type 59) the corrected document's type and number
					// are used. For example, tipodocumentoCCe 6 with NumeroDocumentoCCe 789 gives
					// "CT-e número: 789", and type 12 with NumeroSequencia 456 gives "NF-e número:
					// 456".
					assunto = string.Format("{0} número: {1}"
						, (documento.tipodocumento == 59 ? SiglaDocumento(documento.tipodocumentoCCe) : SiglaDocumento(documento.tipodocumento))
						, (documento.tipodocumento == 59 ? documento.NumeroDocumentoCCe : documento.NumeroSequencia));
				}
				else
				{
					foreach (var macro in ListaMacros)
					{
						if (_macros.ContainsKey(macro))
						{
							assunto = Regex.Replace(assunto, Regex.Escape(macro), _macros[macro], RegexOptions.IgnoreCase);
						}
					}
				}
			}
			return assunto;
		}

		/// <summary>
		/// Null gives ""; a type missing from the table makes the dictionary indexer throw
		/// KeyNotFoundException.
		/// </summary>
		public static string SiglaDocumento(int? pTipoDocumento)
		{
			if (!pTipoDocumento.HasValue) return "";

			var tipos = new Dictionary<int, string>() { 
				{ 6, "CT-e" }, 
				{ 10, "NFS-e" }, 
				{ 12, "NF-e" },
				{ 142, "MDF-e" },
				{ 59, "CC-e" },
				{ 13, "CRT" },
			};

			return tipos[pTipoDocumento.Value];
		}
	}
}
