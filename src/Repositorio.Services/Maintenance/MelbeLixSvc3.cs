/*
 * Registers the maintenance service with code 35 and loads a larger set of grouped settings,
 * optionally against a caller-supplied BancoContexto. The constructor stores that context, checks
 * the maintenance schema and adds the gerenciamentoservico row if Find returns nothing. It then
 * loads the parameters and calls AcaoPrimeiraExecucao with primeiraExecucao. CarregarParametros is
 * public and can be called again later; when given no context, it falls back to the one stored at
 * construction, so reloads read from the same database as the first load. Failures are logged to
 * the Windows event log with the connection string password masked and then rethrown.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Util;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace Repositorio.Services.Maintenance
{
    public class MelbeLixSvc3 : Enums
    {
        public int CodigoServico;

        /// <summary>
        /// Set once in the constructor and null when no external context is given; later calls to
        /// CarregarParametros without an argument use it.
        /// </summary>
        private BancoContexto ctxExterno;

        public MelbeLixSvc3(string pEventoWindowsLog, string pEventoWindowsFonte, BancoContexto pctxExterno = null)
        {
            gerenciamentoservicoRepositorio grepo = null;
            try
            {
                // Stored before anything else so that the schema check, the repository and the
                // parameter reload all see the same context.
                ctxExterno = pctxExterno;

                CodigoServico = 35;

                // Passing ctxExterno here makes the schema check run on the external context when
                // one was supplied.
                ConsultaParametro param = new ConsultaParametro(ctxExterno);
                param.VerificarSchemaManutencao();

                // With an external context, the registration is read and written through that
                // context; otherwise the repository is built without one.
                if (ctxExterno == null)
                    grepo = new gerenciamentoservicoRepositorio((Action<string>)null);
                else
                    grepo = new gerenciamentoservicoRepositorio(ctxExterno);

                // Looks the row up by CodigoServico with Find instead of a predicate query. A null
                // result triggers the one-time insert and SaveAll.
                if (grepo.Find(CodigoServico) == null)
                {
                    grepo.Adicionar(new Repositorio.Entidades.Repositorios.gerenciamentoservico
                    {
                        codigoservico = CodigoServico,
                        descricao = "Serviço processamento de EDI de importação e exportação.",
                        nome = "MelbeLixSvc3"
                    });
                    grepo.SaveAll();
                }

                // pctxExterno equals ctxExterno at this point, so passing it here or passing null
                // reaches the same context.
                CarregarParametros(pctxExterno);

                // Must follow CarregarParametros, because primeiraExecucao starts as false and
                // only holds the stored value after loading.
                param.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                string Message = ex.Message == null ? "" : ex.Message;
                string InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                string ConnectionString = Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString ?? "", @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");
                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, $"Message: {Message};\r\n InnerException: {InnerException};\r\n StackTrace: {StackTrace};\r\n Conexao: {ConnectionString}", EventLogEntryType.Error);
                throw ex;
            }
        }

        /// <summary>
        /// A non-null pctx overrides the stored context for this load only. ctxExterno itself is
        /// not changed, so a later call with no argument goes back to it.
        /// </summary>
        public void CarregarParametros(BancoContexto pctx = null)
        {
            ConsultaParametro consulta;

            if (pctx != null)
                consulta = new ConsultaParametro(pctx);
            else
                consulta = new ConsultaParametro(ctxExterno);

            logDebug = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            primeiraExecucao = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);

            // Units are stated per setting in the descriptions. This reload interval is in minutes
            // (default 5), while the web service timeout below is in seconds, with 600 being 10
            // minutes.
            TempoPadraoParametrosRecarregar = (int)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoParametrosRecarregar", "Intervalo (em minutos) para recarregar os parametros do serviço.", "5");
            TimeOutAvaWebRPTConsultaLatromi = (int)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TimeOutAvaWebRPTConsultaLatromi", "Define o tempo (em segundos) do timeout de espera da resposta do consumo do webservice, por padrão está definido em 600 segundos equivalente a 10 minutos.", "600");
            
            // From here on, each call adds a group label such as "Exportação Arquivo". Calls like
            // this one pass a boolean before the label, whereas TempoPadraoProcessamento and
            // DiaAnteriorProcessarDocumento pass the label right after the default, so a different
            // RetornaValor overload is chosen.
            ProcessarExportacaoArquivo = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "ProcessarExportacaoArquivo", "Executar processamento da fila de exportação arquivo.", "true", true, "Exportação Arquivo");
            TempoPadraoProcessamento = (int)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo em minutos entre cada turno de processamento do serviço.", "5", "Exportação Arquivo");
            // Defaults to 30, meaning documents from 30 days before today up to today are fetched,
            // per the description.
            DiaAnteriorProcessarDocumento = (int)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "DiaAnteriorProcessarDocumento", "Por padrão este campo será definido com o valor 30, ou seja serão buscados os registros de 30 dias atrás até o dia atual.", "30", "Exportação Arquivo");
            VerificarEmailRemetente = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "VerificarEmailRemetente", "Verificar se o email do remetente é valido.", "true", true, "Exportação Arquivo");
            PermitirEmailRetornoComoRemetente = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "PermitirEmailRetornoComoRemetente", "Permitir tornar o email de retorno também como rementente do email enviado.", "false", true, "Exportação Arquivo");
            // An integer ceiling on e-mails per hour, defaulting to 0. Unlike the other integers
            // in this group, it is read with the boolean argument before the label.
            QuantidadeEmailHora = (int)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "QuantidadeEmailHora", "Quantidade máxima de e-mails por hora.", "0", true, "Exportação Arquivo");

            ProcessarExportacaoDocumento = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "ProcessarExportacaoDocumento", "Executar processamento da fila de exportação documento.", "true", true, "Exportação Documento");
            ProcessarPreExportacaoArquivo = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "ProcessarPreExportacaoArquivo", "Executar processamento da fila de preexportação arquivo.", "true", true, "Exportação Documento");
            ProcessarGeracaoEmailOcorrencia = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "ProcessarGeracaoEmailOcorrencia", "Executar a geração de e-mail de ocorrências.", "true", true, "Exportação Documento");
            DratevioI_Url = (string)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Varchar, "DratevioI_Url", "URL do dratevioi no cliente", "", true, "Exportação Documento");
            // The URL defaults point at localhost, so an installation that keeps them will call
            // the local machine; DratevioI_Url instead defaults to an empty string.
            AvaWebRPT_Url = (string)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Varchar, "AvaWebRPT_Url", "Url do WS AvaWebRPT.", "http://localhost/dratevio/ediws/WebRPT.asmx", true, "Exportação Documento");
            EDIWS_RaizUrl = (string)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Varchar, "EDIWS_RaizUrl", "Endereço onde está instalado o EDIWS.", "http://localhost/", true, "Exportação Documento");

            // The removal settings mix units. DiaAnteriorRemoverArquivo counts days back from
            // today (default 30), and TempoPadraoProcessamentoRemocaoArquivos is an interval in
            // hours (default 8), unlike the minute-based TempoPadraoProcessamento.
            ProcessarRemoverArquivosAntigos = (bool)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "ProcessarRemoverArquivosAntigos", "Habilitar remoção de arquivos antigos com data de inclusão igual ou superior a configurada.", "true", true, "Remover Arquivos Antigos");
            DiaAnteriorRemoverArquivo = (int)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "DiaAnteriorRemoverArquivo", "Por padrão este campo será definido com o valor 30, ou seja serão removidos os registros maior 30 dias a contar da data atual.", "30", "Remover Arquivos Antigos");
            TempoPadraoProcessamentoRemocaoArquivos = (int)consulta.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoProcessamentoRemocaoArquivos", "Intervalo em horas entre cada turno de processamento para remoção de arquivos antigos.", "8", "Remover Arquivos Antigos");
        }

        public bool logDebug { get; set; }

        public bool logError { get; set; }

        public bool logWarning { get; set; }

        public bool logSQL { get; set; }

        public bool primeiraExecucao { get; set; }

        public bool ProcessarExportacaoArquivo { get; set; }

        public int TempoPadraoProcessamento { get; set; }

        public int TempoPadraoParametrosRecarregar { get; set; }

        public int TimeOutAvaWebRPTConsultaLatromi { get; set; }

        public int DiaAnteriorProcessarDocumento { get; set; }

        public bool VerificarEmailRemetente { get; set; }

        public bool PermitirEmailRetornoComoRemetente { get; set; }

        public int QuantidadeEmailHora { get; set; }

        public string DratevioI_Url { get; set; }

        public string AvaWebRPT_Url { get; set; }

        public string EDIWS_RaizUrl { get; set; }

        public bool ProcessarExportacaoDocumento { get; set; }

        public bool ProcessarPreExportacaoArquivo { get; set; }

        public bool ProcessarGeracaoEmailOcorrencia { get; set; }

        public bool ProcessarRemoverArquivosAntigos { get; set; }

        public int DiaAnteriorRemoverArquivo { get; set; }

        public int TempoPadraoProcessamentoRemocaoArquivos { get; set; }
    }
}
