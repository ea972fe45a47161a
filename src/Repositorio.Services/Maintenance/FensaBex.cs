/*
 * Registers a document-generation service under code 10 and loads a large set of settings that
 * drive its separate processing stages. Construction follows a fixed order: schema check,
 * registration row inserted if missing, parameters loaded, then the first-execution action run
 * with the loaded flag. A caller-supplied context, when present, is shared by the parameter lookup
 * and the repository. The repository is disposed in a finally block whether construction succeeds
 * or fails. Most stage settings pair an enable flag with an interval and pass RetornaValor one
 * extra string that is shared by every parameter of that stage.
 */
using System;
using System.Configuration;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;

namespace Repositorio.Services.Maintenance
{
    public class FensaBex : Enums
    {
        /// <summary>
        /// Fixed at 10 in the constructor and used as the key for this service's registration row
        /// and all of its parameters.
        /// </summary>
        public int CodigoServico;

        /// <summary>
        /// Optional context supplied by the caller and reused by CarregarParametros when no other
        /// context is passed. When it is null, ConsultaParametro and the repository are built
        /// without one.
        /// </summary>
        private DAL.Contexto.BancoContexto ctxExterno;

        public FensaBex(string pEventoWindowsLog, string pEventoWindowsFonte, DAL.Contexto.BancoContexto pctxExterno = null)
        {
            gerenciamentoservicoRepositorio repGerenciamento = null;
            try
            {
                ctxExterno = pctxExterno;

                CodigoServico = 10;

                // Receives the external context even when it is null, matching the repository
                // choice made just below.
                var c = new ConsultaParametro(ctxExterno);

                c.VerificarSchemaManutencao();

                if (ctxExterno == null)
                    repGerenciamento = new gerenciamentoservicoRepositorio();
                else
                    repGerenciamento = new gerenciamentoservicoRepositorio(ctxExterno);

                // Find looks up by key, so the registration row is inserted and saved only when it
                // is absent.
                if (repGerenciamento.Find(CodigoServico) == null)
                {
                    repGerenciamento.Adicionar(new gerenciamentoservico()
                    {
                        codigoservico = CodigoServico,
                        descricao = "Serviço para gerar documentos automaticamento.",
                        nome = "FensaBex"
                    });

                    repGerenciamento.SaveAll();
                }

                CarregarParametros();

                // Depends on CarregarParametros having already loaded primeiraExecucao.
                c.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                var msg = ex.Message == null ? "" : ex.Message;
                var inner = ex.InnerException == null ? "" : ex.InnerException.ToString();
                var stack = ex.StackTrace == null ? "" : ex.StackTrace;
                var conn = ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString;
                // Masks each password or pwd value before logging. For example, "Server=s;pwd=abc"
                // becomes "Server=s;pwd=***".
                conn = System.Text.RegularExpressions.Regex.Replace(conn ?? "", @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");

                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte,
                    $"Message: {msg};\r\n InnerException: {inner};\r\n StackTrace: {stack};\r\n Conexao: {conn}");

                throw ex;
            }
            finally
            {
                // The null-conditional call covers an exception thrown before the repository was
                // created, in which case there is nothing to dispose.
                repGerenciamento?.Dispose();
            }
        }

        /// <summary>
        /// A context passed here takes precedence over the one kept from construction. Otherwise
        /// the stored context, possibly null, is used.
        /// </summary>
        public void CarregarParametros(DAL.Contexto.BancoContexto pctx = null)
        {
            ConsultaParametro c = null;

            if (pctx != null)
                c = new ConsultaParametro(pctx);
            else
                c = new ConsultaParametro(ctxExterno);

            // This flag is read and applied through SetAtualizarInformacoesServico, with
            // "LimiteThreadAtiva" in the name list, before any other parameter is loaded.
            AtualizarInformacoesServico = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "AtualizarInformacoesServico", "Atualiza as descrições e agrupadores dos parâmetros do serviço.", "true", false);
            c.SetAtualizarInformacoesServico(CodigoServico, AtualizarInformacoesServico, new System.Collections.Generic.List<string>() { "LimiteThreadAtiva" });

            logDebug = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            primeiraExecucao = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);
            // This interval is read together with TipoIntervaloProcessamento, where 1 means
            // minutes and 2 means seconds, per its description. The defaults of 1 and 1 give one
            // minute, while type 2 with a value of 30 would mean 30 seconds.
            TempoPadraoProcessamento = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos/segundos) entre cada turno de processamento do serviço.", "1");
            TipoIntervaloProcessamento = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TipoIntervaloProcessamento", "Tipo de intervalo entre cada turno de processamento do serviço, 1 - Minutos ou 2 - Segundos.", "1");
            EDIWS_RaizUrl = (string)c.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "EDIWS_RaizUrl", "Endereço onde está instalado o EDIWS.", "http://localhost/");
            // Look-back window in days for document generation. The default text passed is "30".
            DiaAnteriorGerarDocumento = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "DiaAnteriorGerarDocumento", "Por padrão este campo será definido com valor 5, ou seja serão buscados os registros de 5 dias atrás até o dia atual.", "30");
            // Number of days before the informed collection date that are searched when linking
            // XML to a collection. The default is 30.
            DiaCorteVinculoXMLColeta = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "DiaCorteVinculoXMLColeta", "Por padrão este campo será definido com valor 30, ou seja serão vinculados os xml na coleta buscando de 30 dias antes da data informada para coleta. ", "30");

            //Importação Wms.
            HabilitarImportacaoWms = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarImportacaoWms", "Habilita importação automatica de xml para gerar notas de wms.", "false", "NotaFiscalEntradaWms");
            // The three WMS settings share the trailing "NotaFiscalEntradaWms" argument. Import is
            // off by default and runs on a 5-minute interval.
            TempoPadraoProcessamentoWms = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoWms", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "5", "NotaFiscalEntradaWms");
            // User code recorded as the inclusion user for automatically created WMS documents.
            // The default is 2.
            UsuarioPadraoInclusaoWms = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "UsuarioPadraoInclusaoWms", "Usuário padrão para inclusão de documentos automaticos de wms.", "2", "NotaFiscalEntradaWms");

            //Stages independentes
            QtdXmlProcessarInteracao = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "QtdXmlProcessarInteracao", "Quantidade de xml a ser processado em cada iteração do serviço.", "20", "GerarDocumentoAutomaticoColeta");
            // Each stage below reads an enable flag that defaults to false and an interval that
            // defaults to 5 minutes, both under the same stage label.
            HabilitarFaturaBaixa = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarFaturaBaixa", "Habilita baixa de fatura.", "false", "FaturaBaixa");
            TempoPadraoProcessamentoFaturaBaixa = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoFaturaBaixa", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "5", "FaturaBaixa");
            HabilitarDespesaOperacional = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarDespesaOperacional", "Habilita despesa operacional.", "false", "DespesaOperacional");
            TempoPadraoProcessamentoDespesaOperacional = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoDespesaOperacional", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "5", "DespesaOperacional");
            HabilitarFilaNotaFiscalEntrada = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarFilaNotaFiscalEntrada", "Habilita fila emissão nota fiscal entrada.", "false", "FilaEmissaoNFEntrada");
            TempoPadraoProcessamentoFilaNFEntrada = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoFilaNFEntrada", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "5", "FilaEmissaoNFEntrada");
            // The NFEntradaMDe stage has only an interval here; no enable flag is read for it.
            TempoPadraoProcessamentoNFEntradaMDe = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoNFEntradaMDe", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "5", "NFEntradaMDe");


            // Reload interval in minutes with a default of 5. Unlike the stage settings, it is
            // read without a label argument.
            TempoPadraoParametrosRecarregar = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoParametrosRecarregar", "Intervalo (em minutos) para recarregar os parametros do serviço.", "5");

            // The script-processing stage is the only stage enabled by default, and it runs on a
            // 15-minute interval.
            HabilitarFilaProcessamentoFilaScripts = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarFilaProcessamentoFilaScripts", "Habilita fila de processamento de scripts.", "true", "Processamento Scripts");
            TempoPadraoProcessamentoFilaScripts = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoFilaScripts", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "15", "Processamento Scripts");

            // Automatic collection from received XML is off by default and uses a 5-minute
            // interval.
            HabilitarGerarColetaAutomatico = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "HabilitarGerarColetaAutomatico", "Habilita fila de processamento de coleta automatica.", "false", "Coleta Automatica XML Recebido");
            TempoPadraoProcessamentoGerarColetaAutomatico = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamentoGerarColetaAutomatico", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "5", "Coleta Automatica XML Recebido");
        }

        public bool logDebug { get; set; }
        public bool logError { get; set; }
        public bool logWarning { get; set; }
        public bool logSQL { get; set; }
        public bool primeiraExecucao { get; set; }
        public int TempoPadraoProcessamento { get; set; }
        /// <summary>
        /// Expected to be 1 for minutes or 2 for seconds, per the parameter description; no other
        /// value is checked here.
        /// </summary>
        public int TipoIntervaloProcessamento { get; set; }
        public string EDIWS_RaizUrl { get; set; }
        public int DiaAnteriorGerarDocumento { get; set; }
        public int DiaCorteVinculoXMLColeta { get; set; }

        //Importação Automatica Wms
        public bool HabilitarImportacaoWms { get; set; }
        public int TempoPadraoProcessamentoWms { get; set; }
        public int UsuarioPadraoInclusaoWms { get; set; }

        //Stages independentes.
        public int QtdXmlProcessarInteracao { get; set; }
        public bool HabilitarFaturaBaixa { get; set; }
        public int TempoPadraoProcessamentoFaturaBaixa { get; set; }
        public bool HabilitarDespesaOperacional { get; set; }
        public int TempoPadraoProcessamentoDespesaOperacional { get; set; }
        public bool HabilitarFilaNotaFiscalEntrada { get; set; }
        public int TempoPadraoProcessamentoFilaNFEntrada { get; set; }
        public int TempoPadraoProcessamentoNFEntradaMDe { get; set; }

        /// <summary>
        /// Holds the value read by CarregarParametros; nothing in this class reloads the parameters
        /// on this interval by itself.
        /// </summary>
        public int TempoPadraoParametrosRecarregar { get; set; }
        public bool AtualizarInformacoesServico { get; set; }

        public bool HabilitarFilaProcessamentoFilaScripts { get; set; }
        public int TempoPadraoProcessamentoFilaScripts { get; set; }

        public bool HabilitarGerarColetaAutomatico { get; set; }
        /// <summary>
        /// Interval in minutes for the automatic-collection stage, paired with
        /// HabilitarGerarColetaAutomatico.
        /// </summary>
        public int TempoPadraoProcessamentoGerarColetaAutomatico { get; set; }

    }
}
