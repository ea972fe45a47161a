/*
 * Sets up the maintenance service that downloads xml from the sefaz distribution webservices and
 * exposes its settings as public properties. The constructor checks the maintenance schema,
 * inserts service record 6 when it is missing, loads every parameter and then runs the
 * first-execution action with the loaded primeiraExecucao flag. Each parameter is fetched by name
 * through ConsultaParametro, together with a field format, a description and a default string, and
 * the result is cast into the matching property. When construction fails, the error and a masked
 * connection string are written to the Windows event log and the exception is rethrown.
 */
using System;
using System.Text.RegularExpressions;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;

namespace Repositorio.Services.Maintenance
{
    /// <summary>
    /// Until CarregarParametros runs, the properties below hold their type defaults (false, null,
    /// 0).
    /// </summary>
    public class CalteLio : Enums
    {
        /// <summary>
        /// Set to 6 by the constructor. It is the key for the service record and for every
        /// parameter lookup, so changing it makes a later CarregarParametros call read another
        /// service's parameters.
        /// </summary>
        public int CodigoServico;
        
        /// <summary>
        /// Holds the caller's context, or null. When it is null, the repository is built with its
        /// parameterless constructor and ConsultaParametro receives null.
        /// </summary>
        private BancoContexto ctxExterno;

        #region Construtor


        /// <summary>
        /// Contrutor do service
        /// </summary>
        public CalteLio(string pEventoWindowsLog, string pEventoWindowsFonte, BancoContexto pctxExterno = null)
        {
            gerenciamentoservicoRepositorio rep = null;

            try
            {
                // Stored first because ConsultaParametro, the repository choice and
                // CarregarParametros all read this field.
                ctxExterno = pctxExterno;

                CodigoServico = 6;

                ConsultaParametro objConsultaParametro = new ConsultaParametro(ctxExterno);
                // The schema check runs before the service record is looked up or any parameter is
                // read.
                objConsultaParametro.VerificarSchemaManutencao();

                if (ctxExterno == null)
                {
                    rep = new gerenciamentoservicoRepositorio();
                }
                else
                {
                    rep = new gerenciamentoservicoRepositorio(ctxExterno);
                }

                //Parametros
                if (rep.Find(CodigoServico) == null)
                {
                    // Runs only when Find returns null, so constructing the service again after
                    // the first save does not insert a second record for the same code.
                    rep.Adicionar(new gerenciamentoservico() {
                        codigoservico = CodigoServico,
                        descricao = "Serviço para download de xml através da sefaz.",
                        nome = "Ava-DFE4Service"
                    });
                    // Commits the new record before the parameters for this service code are
                    // loaded.
                    rep.SaveAll();
                }
                
                //Carrega a lista de parametros do serviço.
                CarregarParametros();

                // Passes the primeiraExecucao value that CarregarParametros has just loaded, so
                // this call must stay after the load.
                objConsultaParametro.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                //Grava evento no log do windows.
                string Message = ex.Message == null ? "" : ex.Message;
                // ToString on the inner exception gives its type, message and stack trace, not
                // only the message.
                string InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;

                // The regex replaces whatever follows password or pwd, up to the next semicolon,
                // and keeps the key as written. For example, "Server=x;Pwd = abc;User=y" becomes
                // "Server=x;Pwd=***;User=y".
                string connectionString = System.Configuration.ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString;
                if (!string.IsNullOrEmpty(connectionString))
                    connectionString = Regex.Replace(connectionString, @"(password|pwd)\s*=\s*[^;]*", "$1=***", RegexOptions.IgnoreCase);
                // Logged as an Error entry under the log and source names the caller passed to the
                // constructor.
                Repositorio.Util.EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}", Message, InnerException, StackTrace, connectionString), System.Diagnostics.EventLogEntryType.Error);

                // The exception goes back to the caller after logging, so no half-built instance
                // is returned.
                throw ex;
            }

        }
        #endregion

        #region Carregar parametros
        /// <summary>
        /// Carrega os valores dos parametros do sistema.
        /// </summary>
        public void CarregarParametros(BancoContexto pctx = null)
        {
            ConsultaParametro objConsultaParametro;
            // A context passed here overrides the one kept from the constructor for this load
            // only. Otherwise the stored context, which may be null, is used.
            if (pctx != null)
                objConsultaParametro = new ConsultaParametro(pctx);
            else
                objConsultaParametro = new ConsultaParametro(ctxExterno);
            
            //Atualiza campos das informações do serviço
            AtualizarInformacoesServico = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "AtualizarInformacoesServico", "Atualiza as descrições e agrupadores dos parâmetros do serviço.", "true", false);
            objConsultaParametro.SetAtualizarInformacoesServico(CodigoServico, AtualizarInformacoesServico);
            
            // Each result is unboxed directly, so the cast must match the format: Boolean to bool,
            // Varchar to string, Integer to int. A mismatch throws InvalidCastException, which
            // inside the constructor is logged and rethrown.
            logDebug = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL= (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            // Loaded here and used by the constructor right after this method returns.
            primeiraExecucao = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);

            HabilitarCTeDistribuicaoDFe = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarCTeDistribuicaoDFe", "Habilita a importação de xml de CT-e através do webservice de distribuição da sefaz.", "false");
            HabilitarNFeDistribuicaoDFe = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarNFeDistribuicaoDFe", "Habilita a importação de xml de NF-e através do webservice de distribuição da sefaz.", "true");
            // Text value with default "producao". The two pairs of url parameters below hold the
            // production and homologation addresses.
            ambienteEmissao = (string)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "ambienteEmissao", "Ambiente de envio para sefaz producao ou homologacao.", "producao");
            TipoInclusao_XmlDocumentoEletronico = (int)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TipoInclusao_XmlDocumentoEletronico", "Código de tipo de inclusão na tabela xmldocumentoeletronico.", "4");
            CaracteresEspeciaisUnicode = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "CaracteresEspeciaisUnicode", "Elemina caracteres especiais na inclusão do conteudo do xml.", "false");
            xmldistribuicaodfe_salvar_nfe = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "xmldistribuicaodfe_salvar_nfe", "Salvar xml da nfe/cte na tabela xmldistribuicaodfe do schema manutencao.", "false");
            xmldistribuicaodfe_salvar_nfe_evento = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "xmldistribuicaodfe_salvar_nfe_evento", "Salvar xml do evento da nfe/cte na tabela xmldistribuicaodfe do schema manutencao.", "false");
            // Value in minutes, with a default of 5.
            TempoPadraoProcessamento = (int)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "5");
            urlWSNFeDistribuicao_Producao = (string)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "urlWSNFeDistribuicao_Producao", "Url do webservice de distribução da NFe produção.", "https://www1.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx");
            urlWSNFeDistribuicao_Homologacao = (string)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "urlWSNFeDistribuicao_Homologacao", "Url do webservice de distribução da NFe homologação.", "https://hom.nfe.fazenda.gov.br/NFeDistribuicaoDFe/NFeDistribuicaoDFe.asmx");
            urlWSCTeDistribuicao_Producao = (string)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "urlWSCTeDistribuicao_Producao", "Url do webservice de distribução do CTe produção.", "https://www1.cte.fazenda.gov.br/CTeDistribuicaoDFe/CTeDistribuicaoDFe.asmx");
            urlWSCTeDistribuicao_Homologacao = (string)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "urlWSCTeDistribuicao_Homologacao", "Url do webservice de distribução do CTe homologação.", "https://hom1.cte.fazenda.gov.br/CTeDistribuicaoDFe/CTeDistribuicaoDFe.asmx");
            // Default "false". The description limits the stop to the importing branch.
            pararExecucaoErroImportarXML = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "pararExecucaoErroImportarXML", "Parar o procedimento de importaçãoo da filial caso ocorra um erro ao importar o XML.", "false");
            InclurMDeUtilizandoResumoNFe = (bool)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "InclurMDeUtilizandoResumoNFe", "Incluir a manifestação destinatário utilizando o resumo da NF-e.", "false");
            // Value in minutes, with a default of 5. It is loaded like the other values and is not
            // used anywhere in this class.
            TempoPadraoParametrosRecarregar = (int)objConsultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoParametrosRecarregar", "Intervalo (em minutos) para recarregar os parametros do serviço.", "5");
        }
        #endregion

        #region Propriedades
        /// <summary>
        /// The four log flags default to false for debug and SQL and to true for errors and
        /// warnings when the parameter takes its default.
        /// </summary>
        public bool logDebug { get; set; }

        public bool logError { get; set; }

        public bool logWarning { get; set; }

        public bool logSQL { get; set; }

        public bool primeiraExecucao { get; set; }

        public bool HabilitarCTeDistribuicaoDFe { get; set; }

        public bool HabilitarNFeDistribuicaoDFe { get; set; }

        /// <summary>
        /// Holds the stored text as it is, with no check that it is producao or homologacao.
        /// </summary>
        public string ambienteEmissao { get; set; }

        /// <summary>
        /// Loaded from an Integer parameter whose default is "4".
        /// </summary>
        public int TipoInclusao_XmlDocumentoEletronico { get; set; }

        public bool CaracteresEspeciaisUnicode { get; set; }
        public bool xmldistribuicaodfe_salvar_nfe { get; set; }
        public bool xmldistribuicaodfe_salvar_nfe_evento { get; set; }
        public int TempoPadraoProcessamento { get; set; }

        /// <summary>
        /// These four URLs default to the sefaz NF-e and CT-e distribution endpoints passed as
        /// defaults in CarregarParametros.
        /// </summary>
        public string urlWSNFeDistribuicao_Producao { get; set; }
        public string urlWSNFeDistribuicao_Homologacao { get; set; }

        public string urlWSCTeDistribuicao_Producao { get; set; }
        public string urlWSCTeDistribuicao_Homologacao { get; set; }

        public bool pararExecucaoErroImportarXML { get; set; }

        public bool InclurMDeUtilizandoResumoNFe { get; set; }
        public int TempoPadraoParametrosRecarregar { get; set; }
        /// <summary>
        /// Set by CarregarParametros before the other properties and also passed to
        /// ConsultaParametro.
        /// </summary>
        public bool AtualizarInformacoesServico { get; set; }
        #endregion
    }
}
