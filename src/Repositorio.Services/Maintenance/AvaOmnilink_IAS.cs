/*
 * Registers a maintenance service under code 16 and loads its timing and retention settings. The
 * constructor checks the maintenance schema and adds the gerenciamentoservico row for the code
 * only when it is missing. It then fills the properties from ConsultaParametro and finally passes
 * primeiraExecucao to AcaoPrimeiraExecucao, which is why parameters must be loaded first. On any
 * exception, the message, inner exception, stack trace and a connection string with its password
 * masked go to the Windows event log before the exception is rethrown.
 */
using Repositorio.DAL.Repositorios;
using Repositorio.Util;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Repositorio.Services.Maintenance
{
    public class AvaOmnilink_IAS : Enums
    {
        public int CodigoServico;

        public AvaOmnilink_IAS(string pEventoWindowsLog, string pEventoWindowsFonte)
        {
            try
            {
                CodigoServico = 16;

                ConsultaParametro param = new ConsultaParametro();
                param.VerificarSchemaManutencao();

                // The repository is disposed at the end of the using block. CarregarParametros
                // runs inside that block but reads through its own ConsultaParametro rather than
                // through grepo.
                using (gerenciamentoservicoRepositorio grepo = new gerenciamentoservicoRepositorio((Action<string>)null))
                {
                    var aux = grepo.Get(x => x.codigoservico == this.CodigoServico).FirstOrDefault();
                    if (aux == null)
                    {
                        grepo.Adicionar(new Repositorio.Entidades.Repositorios.gerenciamentoservico
                        {
                            codigoservico = CodigoServico,
                            descricao = "Serviço para integração com a Omnilink.",
                            nome = "AvaOmnilink_IAS"
                        });
                        // SaveAll commits the new row before any parameter is read for this code.
                        grepo.SaveAll();
                    }

                    this.CarregarParametros();
                }

                param.AcaoPrimeiraExecucao(CodigoServico, this.primeiraExecucao);
            }
            catch (Exception ex)
            {
                string Message = ex.Message == null ? "" : ex.Message;
                string InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                string ConnectionString = Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString ?? "", @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");
                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, $"Message: {Message};\r\n InnerException: {InnerException};\r\n StackTrace: {StackTrace};\r\n Conexao: {ConnectionString}", EventLogEntryType.Error);
                // Rethrowing after logging means construction fails visibly to the caller instead
                // of leaving an unconfigured instance.
                throw ex;
            }
        }

        public void CarregarParametros()
        {
            ConsultaParametro consulta = new ConsultaParametro();

            this.logDebug = (bool)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            this.logError = (bool)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            this.logWarning = (bool)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            this.logSQL = (bool)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            this.primeiraExecucao = (bool)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);
            this.TempoPadraoProcessamento = (int)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "10");
            // Units differ by parameter. This one and TempoPadraoProcessamento are in minutes (360
            // here, six hours), TempoBuscarDadosServer is in milliseconds (100000 is 100 seconds),
            // and diaManterXML counts days (default 2).
            this.TempoPadraoProcessamentoExcluirXML = (int)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoProcessamentoExcluirXML", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "360");
            this.TempoBuscarDadosServer = (int)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Integer, "TempoBuscarDadosServer ", "Define o tempo (em milissegundo) de espera para busca de informações no servidor, por padrão está definido em 100000 milisegundos equivalente a 100 segundos.", "100000");
            // This is the only text-valued setting here. The Varchar format is paired with a
            // string cast, and a null result would pass that cast as null instead of throwing.
            this.CnpjCpfCodigoRastreadora = (string)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Varchar, "CnpjCpfCodigoRastreadora", "CNPJ utilizado para buscar as configurações da rastreadora.", "03585974000920");
            // Days of XML kept in the table, per the description; with the default of 2, older
            // entries fall outside the retention window.
            this.diaManterXML = (int)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Integer, "diaManterXML", "Quantidade de dias que seram mantidos os xmls na tabela.", "2");
        }

        public bool logDebug { get; set; }

        public bool logError { get; set; }

        public bool logWarning { get; set; }

        public bool logSQL { get; set; }

        public bool primeiraExecucao { get; set; }

        public int TempoPadraoProcessamento { get; set; }

        public int TempoPadraoProcessamentoExcluirXML { get; set; }

        public int TempoBuscarDadosServer { get; set; }

        public string CnpjCpfCodigoRastreadora { get; set; }

        public int diaManterXML { get; set; }
    }
}
