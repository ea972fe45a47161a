/*
 * Holds the settings of one maintenance service, service code 30, and registers that service on
 * first use. The constructor ensures the maintenance schema exists and adds a gerenciamentoservico
 * row if none has code 30. It then calls CarregarParametros, which reads every setting through
 * ConsultaParametro, supplying a default and description for each, and copies it into a public
 * property. Only after that does it hand primeiraExecucao to AcaoPrimeiraExecucao. An optional
 * external BancoContexto is kept and reused for all repository and parameter access; otherwise
 * parameterless constructors are used.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using System;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;

namespace Repositorio.Services.Maintenance
{
    /// <summary>
    /// Inherits from Enums, which supplies the enuFormatoCampo values passed to each RetornaValor
    /// call.
    /// </summary>
    public class AvaRastreamento : Enums
    {
        /// <summary>
        /// Key used for the registry row and every parameter lookup; fixed at 30 by the constructor
        /// before anything reads it.
        /// </summary>
        public int CodigoServico;

        /// <summary>
        /// Context received by the constructor; may stay null, in which case ConsultaParametro and
        /// the repository are built from it or without it as each branch shows.
        /// </summary>
        private BancoContexto ctxExterno;

        /// <summary>
        /// Any failure here is written to the Windows event log under the given log and source
        /// names and then thrown again, so no half-loaded instance is returned.
        /// </summary>
        public AvaRastreamento(string pEventoWindowsLog, string pEventoWindowsFonte, BancoContexto pctxExterno = null)
        {
            try
            {
                ctxExterno = pctxExterno;

                // Must be assigned before the Find, the registry insert and CarregarParametros,
                // since all three key on this code.
                CodigoServico = 30;

                var parametro = new ConsultaParametro(ctxExterno);

                // Runs before any repository work so the registry and parameter reads below have
                // their schema in place.
                parametro.VerificarSchemaManutencao();

                gerenciamentoservicoRepositorio gerenciamentoservicoRep;

                // The repository shares the caller's context when one was given, so the insert
                // below lands in that same context.
                if (ctxExterno == null)
                    gerenciamentoservicoRep = new gerenciamentoservicoRepositorio();
                else
                    gerenciamentoservicoRep = new gerenciamentoservicoRepositorio(ctxExterno);

                // Registers the service only when no row with code 30 exists, so repeated
                // construction does not add duplicates.
                if (gerenciamentoservicoRep.Find(CodigoServico) == null)
                {
                    gerenciamentoservicoRep.Adicionar(
                        new gerenciamentoservico
                        {
                            codigoservico = CodigoServico,
                            descricao = "Serviço para processamento de eventos relacionados a veículo.",
                            nome = "AvaRastreamento"

                        });

                    // Persisted at once so the service row exists before parameters are read
                    // against code 30.
                    gerenciamentoservicoRep.SaveAll();
                }

                // Must run before AcaoPrimeiraExecucao, because it is what sets primeiraExecucao
                // from the stored parameter.
                CarregarParametros();

                // Receives the flag value just loaded, so the first-run action depends on the
                // stored parameter rather than the property's default of false.
                parametro.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception e)
            {
                // Null parts are turned into empty strings so the interpolated event message never
                // prints a null.
                var Message = e.Message == null ? "" : e.Message;
                var InnerException = e.InnerException == null ? "" : e.InnerException.ToString();
                var StackTrace = e.StackTrace == null ? "" : e.StackTrace;
                // The connection string is logged with any password value masked, to help diagnose
                // connection failures.
                var conn = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, $"Message: {Message};\r\n InnerException: {InnerException};\r\n StackTrace: {StackTrace};\r\n Conexao: {conn}", EventLogEntryType.Error);

                throw e;
            }
        }

        /// <summary>
        /// Parses the string with DbConnectionStringBuilder, whose key lookups ignore case, so
        /// "Password" or "PWD" are matched as well. It replaces each value found with asterisks and
        /// rebuilds the string. A string the builder cannot parse yields an empty string instead of
        /// a second exception inside the caller's catch block.
        /// </summary>
        private static string OcultarSenha(string conexao)
        {
            try
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = conexao };
                // Both common spellings of the password key are checked; a string using only one
                // of them still gets masked.
                foreach (var chave in new[] { "password", "pwd" })
                    if (builder.ContainsKey(chave))
                        builder[chave] = "*****";
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                // Returning empty keeps the logging path from failing on an unparseable connection
                // string.
                return "";
            }
        }

        /// <summary>
        /// Reloads every setting from storage. A context passed here takes precedence over the one
        /// kept from the constructor, so callers can refresh within their own context. Each
        /// RetornaValor result is an object unboxed with a direct cast. The enuFormatoCampo given
        /// must therefore produce exactly that type (Boolean to bool, Integer to int, BigInt to
        /// long, Varchar to string), or the cast throws InvalidCastException. The string literal
        /// after the description is the default for that parameter.
        /// </summary>
        public void CarregarParametros(BancoContexto pctx = null)
        {
            ConsultaParametro param;

            // Falls back to ctxExterno, which may itself be null.
            if (pctx != null)
                param = new ConsultaParametro(pctx);

            else
                param = new ConsultaParametro(ctxExterno);

            #region Parametros do serviço

            // Read first because its value is passed straight to SetAtualizarInformacoesServico on
            // the next line.
            AtualizarInformacoesServico = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "AtualizarInformacoesServico", "Atualiza as descrições e agrupadores dos parâmetros do serviço.", "true", false, 12);

            // Called with the current flag and a fixed list of ten parameter names, all prefixed
            // with "macro".
            param.SetAtualizarInformacoesServico(CodigoServico, AtualizarInformacoesServico, new System.Collections.Generic.List<string> { "macroClienteChegada", "macroCarregamentoChegada", "macroCarregamentoInicio", "macroCarregamentoFim", "macroCarregamentoSaida", "macroDescarregamentoFim", "macroDescarregamentoInicio", "macroClienteSaida", "macroViagemFim", "macroViagemInicio" });

            // The four log flags default to debug and SQL off, errors and warnings on.
            logDebug = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false", 1);
            logError = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true", 2);
            logWarning = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true", 3);
            logSQL = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false", 4);
            // Defaults to true, so on a fresh install the constructor passes true to
            // AcaoPrimeiraExecucao.
            primeiraExecucao = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false, 5);

            processarIntegracaoRastreadora = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarIntegracaoRastreadora", "Habilita importação das macros/posição veículo das rastreadoras ativas.", "false", 6);
            // Interval units differ between settings: this one is in minutes (default 5), the
            // vehicle-position cycle below is in seconds (default 30), and the server wait is in
            // milliseconds (default 100000, i.e. 100 seconds).
            TempoPadraoProcessamento = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "5", 7);
            exportaViaAvaExportacao = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "exportaViaAvaExportacao", "Exportar utilizando o avaexportação ou o avamail.", "false", false, 8);
            EmailRetorno = (string)param.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "EmailRetorno", "", "", 9);
            gravarRetornoRastreadora = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "gravarRetornoRastreadora", "Grava na tabela \"rastreadora_retorno\" os retornos da rastreadora.", "false", 10);
            IgnoreTimeZoneXml = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "IgnoreTimeZoneXml", "Ao importar os registros do xml ignora o timezone do xml, caso contrário converte o horário de acordo com o timezone do servidor.", "true", false, 11);

            processarPosicaoVeiculo = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarPosicaoVeiculo", "Habilita a varredura nas posição importadas da rastreadora disparando os eventos/macros configurados.", "false", "Macros/Eventos Dratevio", 13);
            processarPosicaoVeiculoEvento = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarPosicaoVeiculoEvento", "Habilita a varredura nas posição importadas da rastreadora disparando os eventos configurados.", "false", "Macros/Eventos Dratevio", 14);
            processarPosicaoVeiculoMacroDratevio = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarPosicaoVeiculoMacroDratevio", "Habilita a varredura nas posição importadas da rastreadora disparando macros configurados.", "false", "Macros/Eventos Dratevio", 15);
            TempoPadraoProcessamentoPosicaoVeiculo = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoPosicaoVeiculo", "Intervalo (em segundos) entre cada turno de processamento das posições do veículo, por padrão está definido em 30 segundos.", "30", "Macros/Eventos Dratevio", 16);
            // A BigInt parameter, so the cast is to long. Per its description it holds the last
            // processed sequence of the veiculo_posicao table and starts at 0.
            ultimaSequenciaPosicaoVeiculo = (long)param.RetornaValor(CodigoServico, enuFormatoCampo.BigInt, "ultimaSequenciaPosicaoVeiculo", "Ultima sequencia da tabela 'veiculo_posicao' processada.", "0", false, "Macros/Eventos Dratevio", 17);
            cnpjCpfCodigoRastreadoraMacro = (string)param.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "cnpjCpfCodigoRastreadoraMacro", "CNPJ padrão para inclusão das macros.", "00000000000000", "Macros/Eventos Dratevio", 18);
            utilizarMacroDratevioTransporte = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "utilizarMacroDratevioTransporte", "Habilita o processo de inclusão de macros através do Transporte.", "false", "Macros/Eventos Dratevio", 19);

            processarEventosGerenciamentoRisco = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarEventosGerenciamentoRisco", "Habilita a importação de eventos do gerenciamento de risco", "false", "Eventos Gerenciamento Risco", 20);
            TempoPadraoProcessamentoEventosGerenciamentoRisco = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoEventosGerenciamentoRisco", "Intervalo(em minutos) entre cada turno de processamento dos eventos do gerenciamento de risco", "5", "Eventos Gerenciamento Risco", 21);
            gravarRetornoGerenciadoraRiscoEvento = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "gravarRetornoGerenciadoraRiscoEvento", "Grava na tabela \"gerenciadorarisco_eventoretorno\" os retornos dos eventos da gerenciadora de risco.", "false", true, "Eventos Gerenciamento Risco", 22);

            qtdRegistroPositron = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "qtdRegistroPositron", "Quantidade de registro que seram retornados pela Positron a cada interação do serviço", "1000", "POSITRON", 23);
            tempoRequisicaoWebServicePositron = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "tempoRequisicaoWebServicePositron", "Fica requisitando informações de acordo com o tempo(segundos) informado no parametro.", "30", "POSITRON", 24);

            // In milliseconds: the default 100000 divided by 1000 gives the 100 seconds stated in
            // the description.
            TempoBuscarDadosServer = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoBuscarDadosServer ", "Define o tempo (em milissegundo) de espera para busca de informações no servidor, por padrão está definido em 100000 milisegundos equivalente a 100 segundos.", "100000", "OMNILINK", 25);
            diaManterXML = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "diaManterXML", "Quantidade de dias que seram mantidos os xmls na tabela.", "2", "OMNILINK", 26);

            processarBuscarCoordenada = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarBuscarCoordenada", "Habilita o processamento da fila 'manutencao.buscarcoordenada', buscando as coordenadas através do GoogleAPI.", "false", "BuscarCoordenada", 27);
            // Milliseconds to wait between consecutive calls to the geocoding API, default 500,
            // i.e. at most two calls per second from this wait alone.
            TempoPadraoEntreConsultaGoogleAPI = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoEntreConsultaGoogleAPI", "Intervalo (em milissegundo) de espera entre cada consulta do Google API.", "500", false, "BuscarCoordenada", 28);
            TempoPadraoProcessamentoBuscarCoordenada = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoBuscarCoordenada", "Intervalo (em segundos) entre cada turno de processamento da fila de busca das coordenadas, por padrão está definido em 60 segundos.", "60", "BuscarCoordenada", 29);

            processarIntegracaoTrajeto = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarIntegracaoTrajeto", "Habilita a sincronização automática de praças de pedágio e paradas ao percurso do trajeto.", "false", "Integração Trajeto", 30);
            processarIntegracaoPracaPedagio = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarIntegracaoPracaPedagio", "Habilita atualização dos dados das praças de pedágio, só será iniciado caso o parametro 'IntegrarPracaPedagio' esteja desabilitada no serviço AvaIntegração..", "true", "Integração Trajeto", 30);
            TempoPadraoProcessamentoIntegracaoTrajeto = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoIntegracaoTrajeto", "Intervalo (em minutos) entre cada turno de processamento dos trajetos pendentes de sincronização, por padrão está definido em 60 minutos.", "60", "Integração Trajeto", 31);
            TempoPadraoProcessamentoIntegracaoPracaPedagio = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoIntegracaoPracaPedagio", "Intervalo (em minutos) entre cada turno de processamento dos trajetos pendentes de sincronização, por padrão está definido em 60 minutos.", "300", "Integração Trajeto", 31);
            urlDratevioIWSMapas = (string)param.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "urlDratevioIWSMapas", "URL DratevioIWS Mapas.", "http://localhost/DratevioIWS/mapas.svc", "Integração Trajeto", 32);

            processarIntegracaoBIApisul200 = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarIntegracaoBIApisul200", "Habilita a importação de dados BI Apisul 2.00.", "false", "BI Apisul 2.00", 33);
            TempoPadraoProcessamentoBIApisul200 = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoBIApisul200", "Intervalo(em minutos) entre cada turno de processamento das informações de BI Apisul 2.00.", "10", "BI Apisul 2.00", 34);
            schemaBIApisul200 = (string)param.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "schemaBIApisul200", "Schema onde seram armazedas as informações da integração com a Apisul 2.00", "BIApisul200", "BI Apisul 2.00", 35);
            urlBIApisul200_Producao = (string)param.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "urlBIApisul200_Producao", "URL BI Apisul 2.00 produção", "http://api.novoapisullog.apisul.com.br/", "BI Apisul 2.00", 36);
            urlBIApisul200_Homologacao = (string)param.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "urlBIApisul200_Homologacao", "URL BI Apisul 2.00 Homologação", "http://hml.api.novoapisullog.apisul.com.br/", "BI Apisul 2.00", 37);
            DiferencaDtInicialMetodoApisul200 = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "DiferencaDtInicialMetodoApisul200", "Diferença (em horas) data inicial métodos SmpPonto e SmpDinamico.", "96", "BI Apisul 2.00", 38);
            DiferencaDtFinalMetodoApisul200 = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "DiferencaDtFinalMetodoApisul200", "Diferença (em horas) data final métodos SmpPonto e SmpDinamico.", "4", "BI Apisul 2.00", 39);
            // Stored as a Varchar, not a date; the description fixes the text format as
            // 'yyyy-MM-dd HH:mm:ss', and the default is empty.
            dataUltimaImportacaoBIApisul200 = (string)param.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "dataUltimaImportacaoBIApisul200", "Data da ultima importação em formato 'yyyy-MM-dd HH:mm:ss'", "", false, "BI Apisul 2.00", 40);
            TempoPadraoProcessamentoBIApisul200Alerta = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoBIApisul200Alerta", "Intervalo(em minutos) entre cada turno de processamento das informações de BI Apisul 2.00 Alerta.", "30", "BI Apisul 2.00", 41);
            DiferencaDtInicialAlertaApisul200 = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "DiferencaDtInicialAlertaApisul200", "Diferença (em horas) data inicial método Alerta.", "10", "BI Apisul 2.00", 42);
            DiferencaDtFinalAlertaApisul200 = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "DiferencaDtFinalAlertaApisul200", "Diferença (em horas) data final método Alerta.", "4", "BI Apisul 2.00", 43);
            dataUltimaImportacaoAlertaBIApisul200 = (string)param.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "dataUltimaImportacaoAlertaBIApisul200", "Data da ultima importação Alerta em formato 'yyyy-MM-dd HH:mm:ss'", "", false, "BI Apisul 2.00", 44);
            gravarRetornoGerenciadoraRiscoBIApisul200 = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "gravarRetornoGerenciadoraRiscoBIApisul200", "Grava na tabela \"manutencao.gerenciadorarisco_biapisul200_retorno\" os retornos dos ws da gerenciadora de risco.", "false", true, "BI Apisul 2.00", 45);

            processarIntegracaoProLog = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarIntegracaoProLog", "Habilita a importação de dados da ProLog.", "false", false, "ProLog", 46);
            gravarRetornoProlog = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "gravarRetornoProlog", "Grava na tabela \"manutencao.integracaoprolog_retorno\" os retornos do ws.", "false", false, "ProLog", 47);

            // Per the two descriptions, the query window ends at the current time minus this many
            // minutes, and starts that many minutes earlier again. With both at 30 and a run at
            // 12:00, the window is 11:00 to 11:30.
            IntervaloFiltroDeltaTelemetriaDtFinal = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "IntervaloFiltroDeltaTelemetriaDtFinal", "Entre cada turno de processamento das informações do deltatelemetria é necessário informar a data inicial e final de consulta, a data final será preenchida utilizando horário atual menos a quantidade de minutos informadas neste parametro.", "30", "SASCAR", 48);
            IntervaloFiltroDeltaTelemetriaDtInicial = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "IntervaloFiltroDeltaTelemetriaDtInicial", "Entre cada turno de processamento das informações do deltatelemetria é necessário informar a data inicial e final de consulta, a data inicial será preenchida utilizando a data final menos a quantidade de minutos informadas neste parametro.", "30", "SASCAR", 49);

            // These two calls pass null as the group argument.
            MigrarCodigoAutoTrac = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "MigrarCodigoAutoTrac", "Habilita migração de código de veículo e conta autotrac para novo formato.", "false", false, null, 50);
            qtdRegistroAutoTracMacros = (int)param.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "qtdRegistroAutoTracMacros", "Quantidade de registro que seram retornados pela Autotrac a cada interação do serviço ao consultar as macros.", "500", false, null, 51);

            #endregion
        }

        /// <summary>
        /// Log switches filled by CarregarParametros; they stay false until it runs.
        /// </summary>
        public bool logDebug { get; set; }
        public bool logError { get; set; }
        public bool logWarning { get; set; }
        public bool logSQL { get; set; }
        public bool primeiraExecucao { get; set; }

        /// <summary>
        /// Cycle intervals for the different processing loops, each in the unit given by its
        /// parameter description.
        /// </summary>
        public int TempoPadraoProcessamento { get; set; }
        public int TempoPadraoProcessamentoPosicaoVeiculo { get; set; }
        public int TempoPadraoProcessamentoBuscarCoordenada { get; set; }
        public int TempoPadraoProcessamentoIntegracaoTrajeto { get; set; }
        public int TempoPadraoProcessamentoIntegracaoPracaPedagio { get; set; }
        public int TempoPadraoProcessamentoEventosGerenciamentoRisco { get; set; }
        public int TempoPadraoProcessamentoBIApisul200 { get; set; }
        public int TempoPadraoProcessamentoBIApisul200Alerta { get; set; }

        /// <summary>
        /// Enable flags for each processing loop; all default to false except
        /// processarIntegracaoPracaPedagio, which defaults to true.
        /// </summary>
        public bool processarIntegracaoRastreadora { get; set; }
        public bool processarPosicaoVeiculo { get; set; }
        public bool processarPosicaoVeiculoEvento { get; set; }
        public bool processarPosicaoVeiculoMacroDratevio { get; set; }
        public bool processarEventosGerenciamentoRisco { get; set; }
        public bool processarIntegracaoTrajeto { get; set; }
        public bool processarIntegracaoPracaPedagio { get; set; }
        public bool processarIntegracaoBIApisul200 { get; set; }

        /// <summary>
        /// Sequence position tracked in storage between runs, loaded as a long from a BigInt
        /// parameter.
        /// </summary>
        public long ultimaSequenciaPosicaoVeiculo { get; set; }

        public int qtdRegistroPositron { get; set; }
        public int tempoRequisicaoWebServicePositron { get; set; }
        public bool gravarRetornoRastreadora { get; set; }

        public bool gravarRetornoGerenciadoraRiscoEvento { get; set; }

        public bool gravarRetornoGerenciadoraRiscoBIApisul200 { get; set; }
        public string EmailRetorno { get; set; }

        public int TempoBuscarDadosServer { get; set; }
        public int diaManterXML { get; set; }
        public string cnpjCpfCodigoRastreadoraMacro { get; set; }
        public bool utilizarMacroDratevioTransporte { get; set; }

        public bool processarBuscarCoordenada { get; set; }
        public int TempoPadraoEntreConsultaGoogleAPI { get; set; }

        public bool IgnoreTimeZoneXml { get; set; }
        public bool exportaViaAvaExportacao { get; set; }
        /// <summary>
        /// Not assigned by CarregarParametros, so it keeps whatever value is set elsewhere, 0 by
        /// default.
        /// </summary>
        public int TempoPadraoParametrosRecarregar { get; set; }
        public bool AtualizarInformacoesServico { get; set; }

        public string urlDratevioIWSMapas { get; set; }

        /// <summary>
        /// Schema name, endpoint addresses, hour offsets and last-import timestamps used by the
        /// integration group with the same parameter suffix.
        /// </summary>
        public string schemaBIApisul200 { get; set; }
        public string urlBIApisul200_Producao { get; set; }
        public string urlBIApisul200_Homologacao { get; set; }
        public string dataUltimaImportacaoBIApisul200 { get; set; }
        public int DiferencaDtInicialMetodoApisul200 { get; set; }
        public int DiferencaDtFinalMetodoApisul200 { get; set; }
        public string dataUltimaImportacaoAlertaBIApisul200 { get; set; }
        public int DiferencaDtInicialAlertaApisul200 { get; set; }
        public int DiferencaDtFinalAlertaApisul200 { get; set; }

        public bool processarIntegracaoProLog { get; set; }
        public bool gravarRetornoProlog { get; set; }

        public int IntervaloFiltroDeltaTelemetriaDtFinal { get; set; }
        public int IntervaloFiltroDeltaTelemetriaDtInicial { get; set; }
        public bool MigrarCodigoAutoTrac { get; set; }
        public int qtdRegistroAutoTracMacros { get; set; }
    }
}
