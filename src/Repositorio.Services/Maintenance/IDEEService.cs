/*
 * Builds the configuration for one maintenance service and exposes it as public properties. The
 * constructor checks the maintenance schema and registers service code 5 in the
 * gerenciamentoservico table when it has no row yet. It then calls CarregarParametros, which fills
 * each property below through ConsultaParametro.RetornaValor, and finally runs the first-execution
 * action using the freshly loaded flag. CarregarParametros is public and takes an optional
 * context, so the same properties can be read again later against another BancoContexto. A failure
 * anywhere in the constructor is written to the Windows event log, with the connection password
 * masked, and then rethrown.
 */
using System;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using System.Diagnostics;
using System.Configuration;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Repositorio.Services.Maintenance
{
    /// <summary>
    /// Deriving from Enums lets the code write enuFormatoCampo without the Enums prefix. Both
    /// spellings appear below and name the same type.
    /// </summary>
    public class IDEEService : Enums 
    {
        /// <summary>
        /// Set to 5 in the constructor before anything else reads it. It is the key for the service
        /// row lookup and the first argument of every RetornaValor call, so a change here moves the
        /// service row and the parameter lookups together.
        /// </summary>
        public Int32 CodigoServico;

        /// <summary>
        /// Context supplied by the caller, possibly null. When it is null, ConsultaParametro
        /// receives null and the repository is built through its Action&lt;string&gt; constructor
        /// instead.
        /// </summary>
        private BancoContexto ctxExterno;
        
        public IDEEService(string pEventoWindowsLog, string pEventoWindowsFonte, BancoContexto pctxExterno = null)
        {
            gerenciamentoservicoRepositorio repGerenciamentoServico = null;
            try
            {
                // Stored first because CarregarParametros, called below with no argument, falls
                // back to this field. The ConsultaParametro on the next lines also receives it.
                ctxExterno = pctxExterno;
                CodigoServico = 5;//Serviço IDEE efetuar chamada ao webservice para buscar novos registros de documento eletronico
                ConsultaParametro cp = new ConsultaParametro(ctxExterno);
                // Runs before the service row lookup, so the lookup and the parameter reads happen
                // only once this check returns without throwing.
                cp.VerificarSchemaManutencao();
                // The null literal is cast so the compiler picks the Action<string> constructor.
                // An uncast null converts equally to Action<string> and to BancoContexto, which
                // would make the call ambiguous.
                if (ctxExterno == null)
                    repGerenciamentoServico = new gerenciamentoservicoRepositorio((Action<string>)null);
                else
                    repGerenciamentoServico = new gerenciamentoservicoRepositorio(ctxExterno);

                //Registra o serviço na tabela
                if (repGerenciamentoServico.Find(this.CodigoServico) == null)
                {
                    // Insertion happens only when Find returns null, so constructing the service
                    // repeatedly never adds a second row. The nome and descricao values are
                    // written only on that first insert and are not refreshed afterwards.
                    repGerenciamentoServico.Adicionar(new gerenciamentoservico
                    {
                        codigoservico = CodigoServico,
                        descricao = "Serviço para importa documento eletrônico no sistema Dratevio.",
                        nome = "BrabeVio"
                    });

                    // Persists the new row before the parameters are loaded, so it already exists
                    // for the calls that follow.
                    repGerenciamentoServico.SaveAll();
                }

                // Must come before AcaoPrimeiraExecucao, which receives primeiraExecucao as an
                // argument. Without this call the property would still hold its default false.
                CarregarParametros();

                //Verifica se é primeira execução e aplica a ação
                cp.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex) 
            {
                //Tratamento de exceção no construtor não está acontecendo da forma correta, por está motivo estou registrando no Windows log
                String Message = ex.Message == null ? "" : ex.Message;
                // ToString on the inner exception gives its type, message and stack trace, not
                // just the message. The null checks here turn missing parts into empty strings so
                // String.Format always gets four values.
                String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                String Stacktrace = ex.StackTrace == null ? "" : ex.StackTrace;
                // Reads the connection string named ConnDB from the application configuration, so
                // the event entry shows which database was targeted.
                String ConnString = ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString;
                // Keeps the key name as written and replaces the value up to the next semicolon.
                // For example "Server=s;Pwd = abc;User=u" becomes "Server=s;Pwd=******;User=u":
                // the spaces around the equals sign are dropped, and IgnoreCase also matches
                // PASSWORD or PWD.
                ConnString = ConnString == null ? "" : Regex.Replace(ConnString, @"(password|pwd)\s*=\s*[^;]*", "$1=******", RegexOptions.IgnoreCase);
                // Writes one Error entry under the log and source names passed to the constructor.
                // Those names are used only here.
                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, String.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}", Message, InnerException, Stacktrace, ConnString), EventLogEntryType.Error);

                // Rethrown after logging, so the caller still sees the failure and does not
                // receive a partly configured instance.
                throw ex;
            }
        }

        /// <summary>
        /// Uses pctx when one is given, otherwise the context held from construction. Each
        /// RetornaValor call supplies the service code, value format, key, description text and a
        /// default given as a string. Some calls add an extra bool, and from the ZENRIVIK block
        /// onward each call also names its group. The result is cast straight into the matching
        /// property.
        /// </summary>
        public void CarregarParametros(BancoContexto pctx = null)
        {
            ConsultaParametro cp;
            if (pctx != null)
                cp = new ConsultaParametro(pctx);
            else
                cp = new ConsultaParametro(ctxExterno);

            // Read before every other parameter, because its value is handed to
            // SetAtualizarInformacoesServico together with two key names, and that call happens
            // before the remaining lookups.
            AtualizarInformacoesServico = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "AtualizarInformacoesServico", "Atualiza as descrições e agrupadores dos parâmetros do serviço.", "true", false);
            cp.SetAtualizarInformacoesServico(this.CodigoServico, AtualizarInformacoesServico, new List<string> { "UrlHomologWSMultiCTe", "UrlProducaoWSMultiCTe" });

            // The casts are unboxing or reference casts, so each works only if RetornaValor
            // returns exactly a bool, int or string for the requested format. Any other runtime
            // type throws InvalidCastException, which during construction lands in the catch block
            // above.
            logDebug = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            // Defaults to "true", and like AtualizarInformacoesServico it passes false as the
            // extra argument. Its value is used right after this method returns, in
            // AcaoPrimeiraExecucao.
            primeiraExecucao = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);
            // Defaults to "15". The description text records the unit as minutes.
            TempoPadraoProcessamento = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "15");


            CTeDownLoadXML_AnexarNFe = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "CTeDownLoadXML_AnexarNFe", "Define se no momento que for buscar o xml do cte no ambiente da Unidocs, será solicitado também o xml das nfes vinculadas.", "true");
            QtdTentativaRetornoConsulta = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "QtdTentativaRetornoConsulta", "Define quantas tentativas de obter o resultado da consulta dos xmls no sistema da Unidocs serão efetuadas.", "3");
            // The defaults here are written as strings and converted by RetornaValor according to
            // the Integer format. For example, "180" becomes the int 180, which the description
            // gives in seconds.
            TempoNovaTentativaRetornoConsulta = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TempoNovaTentativaRetornoConsulta", "Define o tempo (em segundos) de espera para uma próxima tentativa de obter o resultado da consulta, por padrão será definido com 180 segundos conforme manual.", "180");
            DiaAnteriorGerarDocumento = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "DiaAnteriorGerarDocumento", "Por padrão este campo será definido com o valor 10, ou seja serão buscados os registros de 10 dias atrás até o dia atual.", "10");
            // Defaults to 100000, in milliseconds according to the description, which is 100000 /
            // 1000 = 100 seconds.
            TimeOutClientWebService = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TimeOutClientWebService", "Define o tempo (em milissegundo) do timeout de espera da resposta do consumo do webservice, por padrão está definido em 100000 milisegundos equivalente a 100 segundos.", "100000");

            EDIWS_RaizUrl = (string)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Varchar, "EDIWS_RaizUrl", "Endereço onde está instalado o EDIWS.", "http://localhost/");
            UrlHomologWSUnidocsAutenticacao = (string)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Varchar, "UrlHomologWSUnidocsAutenticacao", "Url do webservice de autenticação no ambiente de homologação da unidocs.", "http://homolog.unidocs.com.br:8088/ws/WsAutenticacao?wsdl");
            UrlHomologWSUnidocsConsultaDownloadCTe = (string)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Varchar, "UrlHomologWSUnidocsConsultaDownloadCTe", "Url do webservice de consulta no ambiente de homologação da unidocs.", "http://homolog.unidocs.com.br:8088/ws/WsConsultaDownloadCTe?wsdl");
            UrlProducaoWSUnidocsAutenticacao = (string)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Varchar, "UrlProducaoWSUnidocsAutenticacao", "Url do webservice de autenticação no ambiente de produção da unidocs.", "https://unidocs.com.br:8088/ws/WsAutenticacao?wsdl");
            UrlProducaoWSUnidocsConsultaDownloadCTe = (string)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Varchar, "UrlProducaoWSUnidocsConsultaDownloadCTe", "Url do webservice de autenticação no ambiente de produção da unidocs.", "https://unidocs.com.br:8088/ws/WsConsultaDownloadCTe?wsdl");
            // Defaults to "true". This is the last ungrouped parameter before the group-labelled
            // blocks start.
            IntegracaoWS_BuscarDocumentoDiaAnterior = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "IntegracaoWS_BuscarDocumentoDiaAnterior", "Integração por webservice, consulta normal buscará documentos do dia anterior até o horário das 12hrs AM.", "true");

            //##### Parametros usado pela integração ZENRIVIK. #####
            TempoPadraoProcessamentoZENRIVIK = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoProcessamentoZENRIVIK", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "15", "ZENRIVIK");
            // From here on each call passes a group label as its final argument. Every call in
            // this block repeats the same label, so a new parameter added to the block should
            // repeat it too.
            HabilitarIntegracaoZENRIVIK = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarIntegracaoZENRIVIK", "Habilita integração com a ZENRIVIK.", "false", "ZENRIVIK");
            // The last imported sequence number is kept as a string, with default "0", rather than
            // as an integer. Like primeiraExecucao it passes false as the extra argument.
            UltimaNSUImportadaZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UltimaNSUImportadaZENRIVIK", "Código do ultimo registro importado.", "0", false, "ZENRIVIK");
            UltimaNSUImportadaZENRIVIK_CTeCancelado = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UltimaNSUImportadaZENRIVIK_CTeCancelado", "Código do ultimo registro importado de cancelamento de CTe.", "0", false, "ZENRIVIK");
            UrlProducaoWSCTeAutorizadoZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlProducaoWSCTeAutorizadoZENRIVIK", "Url do webservice de produção Consulta CTe para ZENRIVIK.", "http://www.controleembarque.com.br/Centauro/SubContratado/envDocSub/Autorizado", "ZENRIVIK");
            UrlHomologWSCTeAutorizadoZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlHomologWSCTeAutorizadoZENRIVIK", "Url do webservice de homologação Consulta CTe para ZENRIVIK.", "http://homolog.controleembarque.com.br/Centauro/Subcontratado/envDocSub/Autorizado", "ZENRIVIK");
            UrlProducaoWSNFeConsultaZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlProducaoWSNFeConsultaZENRIVIK", "Url do webservice de produção Consulta NFe para ZENRIVIK.", "http://www.controleembarque.com.br/Centauro/Subcontratado/envDocSub/NFe", "ZENRIVIK");
            UrlHomologWSNFeConsultaZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlHomologWSNFeConsultaZENRIVIK", "Url do webservice de homologação Consulta NFe para ZENRIVIK.", "http://homolog.controleembarque.com.br/Centauro/Subcontratado/envDocSub/NFe", "ZENRIVIK");
            UrlProducaoWSCTeUploadZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlProducaoWSCTeUploadZENRIVIK", "Url do webservice de produção Upload CTe para ZENRIVIK.", "http://www.controleembarque.com.br/Centauro/Subcontratado/envDocSub/Upload/CTe", "ZENRIVIK");
            UrlHomologWSCTeUploadZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlHomologWSCTeUploadZENRIVIK", "Url do webservice de homologação Upload CTe para ZENRIVIK.", "http://homolog.controleembarque.com.br/Centauro/Subcontratado/envDocSub/Upload/CTe", "ZENRIVIK");
            UrlProducaoWSCTeCanceladoZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlProducaoWSCTeCanceladoZENRIVIK", "Url do webservice de produção CTe cancelado para ZENRIVIK.", "http://www.controleembarque.com.br/Centauro/SubContratado/envDocSub/Cancelado", "ZENRIVIK");
            UrlHomologWSCTeCanceladoZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlHomologWSCTeCanceladoZENRIVIK", "Url do webservice de homologação CTe cancelado para ZENRIVIK.", "http://homolog.controleembarque.com.br/Centauro/SubContratado/envDocSub/Cancelado", "ZENRIVIK");
            AutenticacaoUsuarioZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "AutenticacaoUsuarioZENRIVIK", "Usuário para autenticação no webservice da ZENRIVIK.", "", "ZENRIVIK");
            AutenticacaoTokenZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "AutenticacaoTokenZENRIVIK", "Token para autenticação no webservice da ZENRIVIK.", "", "ZENRIVIK");
            // Defaults to "producao". This method only loads both the production and the
            // homologation URLs; choosing between them by this value is left to the code that
            // reads these properties.
            AmbienteIntegracaoZENRIVIK = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "AmbienteIntegracaoZENRIVIK", "Ambiente de integração para ZENRIVIK producao ou homologacao.", "producao", "ZENRIVIK");
            DiaAnteriorToleranciaUploadCTe = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "DiaAnteriorToleranciaUploadCTe", "Quantidade de dias para tolerância, serão buscados os registros de acordo com o valor desde campo até o dia atual.", "30", "ZENRIVIK");
            GrupoImportacaoXmlZENRIVIK = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "GrupoImportacaoXmlZENRIVIK", "Código do grupo para inclusão do xml na tabela xmldocumentoeletronico.", "1", "ZENRIVIK");
            EmpresaImportacaoXmlZENRIVIK = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "EmpresaImportacaoXmlZENRIVIK", "Código da empresa para inclusão do xml na tabela xmldocumentoeletronico.", "1", "ZENRIVIK");
            FilialImportacaoXmlZENRIVIK = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "FilialImportacaoXmlZENRIVIK", "Código da filial para inclusão do xml na tabela xmldocumentoeletronico.", "1", "ZENRIVIK");
            HabilitarGravarXmlZENRIVIK = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarGravarXmlZENRIVIK", "Habiliar a gravação do envio e retornos do webservice.", "false", "ZENRIVIK");
            // Passes true in the extra position. It is the only call in this method that does so.
            TimeOutClientWebServiceZENRIVIK = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TimeOutClientWebServiceZENRIVIK", "Define o tempo (em milissegundo) do timeout de espera da resposta do consumo do webservice, por padrão está definido em 100000 milisegundos equivalente a 100 segundos.", "100000", true, "ZENRIVIK");



            // Second labelled block. Its URLs, environment, interval and credentials are read the
            // same way as the block above.
            HabilitarIntegracaoMedicinaSegurancaSenior = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarIntegracaoMedicinaSegurancaSenior", "Habilita integração com o Sistema Medicina e Segurança Senior.", "false", "MedicinaSegurancaSenior");
            UrlProducaoWSResultadoExamesSincrono = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlProducaoWSResultadoExamesSincrono", "Url do webservice de produção resultado exames síncrono.", "http://example.com/g5-senior-services/sm_Synccom_senior_g5_rh_sm_ResultadosExames", "MedicinaSegurancaSenior");
            UrlHomologacaoWSResultadoExamesSincrono = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlHomologacaoWSResultadoExamesSincrono", "Url do webservice de homologação resultado exames síncrono.", "", "MedicinaSegurancaSenior");
            AmbienteIntegracaoWSSenior = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "AmbienteIntegracaoWSSenior", "Ambiente de integração para wssenior producao ou homologacao.", "producao", "MedicinaSegurancaSenior");
            TempoPadraoProcessamentoMedicinaSegurancaSenior = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoProcessamentoMedicinaSegurancaSenior", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "10", "MedicinaSegurancaSenior");
            UsuarioIntegracaoMedicinaSegurancaSenior = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UsuarioIntegracaoMedicinaSegurancaSenior", "Usuário para autenticação no webservice do Sistema Medicina e Segurança Senior.", "", "MedicinaSegurancaSenior");
            // The password is read as a plain string with an empty default and stored in a public
            // property.
            SenhaIntegracaoMedicinaSegurancaSenior = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "SenhaIntegracaoMedicinaSegurancaSenior", "Senha para autenticação no webservice do Sistema Medicina e Segurança Senior.", "", "MedicinaSegurancaSenior");



            // Read with no group label, like the parameters at the top of the method. The
            // description text gives the unit as minutes, with a default of 5.
            TempoPadraoParametrosRecarregar = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoParametrosRecarregar", "Intervalo (em minutos) para recarregar os parametros do serviço.", "5");


            //##### Parametros usado pela integração CYVELOR. #####
            HabilitarIntegracaoCYVELOR = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarIntegracaoCYVELOR", "Habilita integração de pedido com a CYVELOR.", "false", "CYVELOR");
            // Third labelled block, for an order integration. It holds an enable flag, an interval
            // with default 10, a token and two endpoint URLs.
            TempoPadraoProcessamentoCYVELOR = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoProcessamentoCYVELOR", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "10", "CYVELOR");
            TokenIntegracaoCYVELOR = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "TokenIntegracaoCYVELOR", "TOKEN de acesso ao webservice de integração CYVELOR.", "", "CYVELOR");
            UrlCYVELORGetPedidos = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlCYVELORGetPedidos", "Url do webservice de integração CYVELOR GET Pedidos.", "http://portal.cyvelor.com/api/order/all", "CYVELOR");
            // Last assignment in the method. A new property added to the class is only loaded if a
            // matching RetornaValor call is added here.
            UrlCYVELORPostProcessarFila = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlCYVELORPostProcessarFila", "Url do webservice de integração CYVELOR POST Processar Fila.", "http://portal.cyvelor.com/api/order", "CYVELOR");
        }
        #region Atributos
        /// <summary>
        /// The four logging switches are read from parameters. By default debug and SQL logging are
        /// off, and error and warning logging are on.
        /// </summary>
        public Boolean logDebug { get; set; }
        public Boolean logError { get; set; }
        public Boolean logWarning { get; set; }
        public Boolean logSQL { get; set; }
        /// <summary>
        /// Filled by CarregarParametros and consumed by the constructor's call to
        /// AcaoPrimeiraExecucao right after loading.
        /// </summary>
        public Boolean primeiraExecucao { get; set; }
        /// <summary>
        /// Main processing interval for the service. Each labelled block below has its own interval
        /// property with its own default.
        /// </summary>
        public Int32 TempoPadraoProcessamento { get; set; }
        public Boolean CTeDownLoadXML_AnexarNFe { get; set; }
        public Int32 QtdTentativaRetornoConsulta { get; set; }
        public Int32 TempoNovaTentativaRetornoConsulta { get; set; }
        public Int32 DiaAnteriorGerarDocumento { get; set; }
        public Int32 TimeOutClientWebService { get; set; }        
        public String EDIWS_RaizUrl { get; set; }
        public String UrlHomologWSUnidocsAutenticacao { get; set; }
        public String UrlHomologWSUnidocsConsultaDownloadCTe { get; set; }
        public String UrlProducaoWSUnidocsAutenticacao { get; set; }
        public String UrlProducaoWSUnidocsConsultaDownloadCTe { get; set; }
        public Boolean IntegracaoWS_BuscarDocumentoDiaAnterior { get; set; }

        #region ZENRIVIK
        public Int32 TempoPadraoProcessamentoZENRIVIK { get; set; }
        public Boolean HabilitarIntegracaoZENRIVIK { get; set; }
        /// <summary>
        /// Stored as text because it is read with the Varchar format. Code that compares sequence
        /// numbers has to convert it first.
        /// </summary>
        public String UltimaNSUImportadaZENRIVIK { get; set; }
        public String UltimaNSUImportadaZENRIVIK_CTeCancelado { get; set; }
        public String UrlProducaoWSCTeAutorizadoZENRIVIK { get; set; }
        public String UrlHomologWSCTeAutorizadoZENRIVIK { get; set; }
        public String UrlProducaoWSNFeConsultaZENRIVIK { get; set; }
        public String UrlHomologWSNFeConsultaZENRIVIK { get; set; }
        public String UrlProducaoWSCTeUploadZENRIVIK { get; set; }
        public String UrlHomologWSCTeUploadZENRIVIK { get; set; }
        public String UrlProducaoWSCTeCanceladoZENRIVIK { get; set; }
        public String UrlHomologWSCTeCanceladoZENRIVIK { get; set; }
        public String AutenticacaoUsuarioZENRIVIK { get; set; }
        public String AutenticacaoTokenZENRIVIK { get; set; }
        /// <summary>
        /// Holds the environment name read from configuration. The production and homologation URL
        /// pairs above are all loaded regardless of this value.
        /// </summary>
        public String AmbienteIntegracaoZENRIVIK { get; set; }
        public Int32 DiaAnteriorToleranciaUploadCTe { get; set; }
        public Int32 GrupoImportacaoXmlZENRIVIK { get; set; }
        public Int32 EmpresaImportacaoXmlZENRIVIK { get; set; }
        public Int32 FilialImportacaoXmlZENRIVIK { get; set; }
        public Boolean HabilitarGravarXmlZENRIVIK { get; set; }
        /// <summary>
        /// Separate from TimeOutClientWebService above, so each integration can be given its own
        /// timeout.
        /// </summary>
        public Int32 TimeOutClientWebServiceZENRIVIK { get; set; }
        #endregion

        #region Integração Medicina e Segurança Senior
        public Boolean HabilitarIntegracaoMedicinaSegurancaSenior { get; set; }
        public String UrlProducaoWSResultadoExamesSincrono { get; set; }
        public String UrlHomologacaoWSResultadoExamesSincrono { get; set; }
        /// <summary>
        /// Environment selector for the second labelled block, with default "producao". The
        /// homologation URL it pairs with has an empty default.
        /// </summary>
        public String AmbienteIntegracaoWSSenior { get; set; }
        public Int32 TempoPadraoProcessamentoMedicinaSegurancaSenior { get; set; }
        public String UsuarioIntegracaoMedicinaSegurancaSenior { get; set; }
        public String SenhaIntegracaoMedicinaSegurancaSenior { get; set; }
        #endregion

        /// <summary>
        /// Interval for reloading the parameters, in minutes by its description, with default 5. It
        /// is read on each CarregarParametros call.
        /// </summary>
        public Int32 TempoPadraoParametrosRecarregar { get; set; }

        /// <summary>
        /// Read first in CarregarParametros and immediately passed to
        /// SetAtualizarInformacoesServico. Its default is "true".
        /// </summary>
        public Boolean AtualizarInformacoesServico { get; set; }

        #region CYVELOR
        public Boolean HabilitarIntegracaoCYVELOR { get; set; }
        public Int32 TempoPadraoProcessamentoCYVELOR { get; set; }
        public String TokenIntegracaoCYVELOR { get; set; }
        public String UrlCYVELORGetPedidos { get; set; }
        /// <summary>
        /// Endpoint for the third block's queue-processing call. It is the last property assigned
        /// in CarregarParametros.
        /// </summary>
        public String UrlCYVELORPostProcessarFila { get; set; }
        #endregion

        #endregion
    }
}
