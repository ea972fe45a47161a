/*
 * Registers a maintenance service under code 17 and loads its settings. The constructor checks the
 * maintenance schema and inserts a gerenciamentoservico row for the code if none exists. It then
 * reads each parameter through ConsultaParametro into the properties below and hands
 * primeiraExecucao to AcaoPrimeiraExecucao. Any failure is written to the Windows event log with a
 * password-masked connection string and then rethrown, so the caller never receives a half-built
 * instance.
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
    public class AvaImportaNotaFiscalSimples : Enums
    {
        public int CodigoServico;

        public AvaImportaNotaFiscalSimples(string pEventoWindowsLog, string pEventoWindowsFonte)
        {
            try
            {
                // The code keys both the registration row and every parameter lookup, so it must
                // be set before anything else runs.
                CodigoServico = 17;

                ConsultaParametro param = new ConsultaParametro();
                param.VerificarSchemaManutencao();

                using (gerenciamentoservicoRepositorio grepo = new gerenciamentoservicoRepositorio((Action<string>)null))
                {
                    var aux = grepo.Get(x => x.codigoservico == this.CodigoServico).FirstOrDefault();
                    // FirstOrDefault yields null only when no row has this code, so the insert
                    // happens once and later constructions reuse the existing row.
                    if (aux == null)
                    {
                        grepo.Adicionar(new Repositorio.Entidades.Repositorios.gerenciamentoservico
                        {
                            codigoservico = CodigoServico,
                            descricao = "Serviço para importar arquivos de nota fiscal simples.",
                            nome = "AvaImportaNotaFiscalSimples"
                        });
                        grepo.SaveAll();
                    }

                    this.CarregarParametros();
                }

                // Runs after CarregarParametros because it needs the stored primeiraExecucao;
                // called earlier, it would see the property's default of false.
                param.AcaoPrimeiraExecucao(CodigoServico, this.primeiraExecucao);
            }
            catch (Exception ex)
            {
                string Message = ex.Message == null ? "" : ex.Message;
                string InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                // Masks password or pwd values case-insensitively before logging and keeps the key
                // as written: "Server=a;Pwd = x1;" becomes "Server=a;Pwd=***;".
                string ConnectionString = Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString ?? "", @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");
                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, $"Message: {Message};\r\n InnerException: {InnerException};\r\n StackTrace: {StackTrace};\r\n Conexao: {ConnectionString}", EventLogEntryType.Error);
                throw ex;
            }
        }

        public void CarregarParametros()
        {
            ConsultaParametro consulta = new ConsultaParametro();

            // Each call passes the service code, the value format, the key, a description and a
            // default text. The unboxing cast requires the returned object to be a bool, otherwise
            // it throws InvalidCastException.
            this.logDebug = (bool)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            this.logError = (bool)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            this.logWarning = (bool)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            this.logSQL = (bool)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            this.primeiraExecucao = (bool)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);            
            // The interval is in minutes, per its description, and defaults to 10.
            this.TempoPadraoProcessamento = (int)consulta.RetornaValor(this.CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "10");
        }

        public bool logDebug { get; set; }

        public bool logError { get; set; }

        public bool logWarning { get; set; }

        public bool logSQL { get; set; }

        public bool primeiraExecucao { get; set; }
        
        public int TempoPadraoProcessamento { get; set; }
        
    }
}
