/*
 * Registers a maintenance service under code 28 and loads its log switches, processing interval
 * and ProcessoSimultaneoDeRegistro flag from ConsultaParametro. The constructor checks the
 * maintenance schema, inserts the service row inside a using block when no row carries that code,
 * loads parameters and then calls AcaoPrimeiraExecucao with the loaded primeiraExecucao. Failures
 * go to the Windows event log with a password-masked connection string and are rethrown.
 */
using System;
using System.Linq;
using Repositorio.Entidades.Repositorios;
using Repositorio.DAL.Repositorios;
using Repositorio.Util;
using System.Diagnostics;
using System.Configuration;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

namespace Repositorio.Services.Maintenance
{
    /// <summary>
    /// Unlike IDEEService it accepts no external context: ConsultaParametro is always built with
    /// its parameterless constructor and the repository through its Action&lt;string&gt; overload.
    /// </summary>
    public class KnLogin : Enums 
    {
        /// <summary>
        /// Set to 28 before any database access and used as the key of every lookup and parameter
        /// read.
        /// </summary>
        public Int32 CodigoServico;

        public KnLogin(string pEventoWindowsLog, string pEventoWindowsFonte)
        {
            try
            {
                CodigoServico = 28;
                ConsultaParametro cp = new ConsultaParametro();
                cp.VerificarSchemaManutencao();
                // The using block disposes the repository when it ends, after registration and
                // CarregarParametros; AcaoPrimeiraExecucao then runs on cp outside it.
                using (gerenciamentoservicoRepositorio repGerenciamentoServico = new gerenciamentoservicoRepositorio((Action<string>)null))
                {
                    //Registra o serviço na tabela
                    if (repGerenciamentoServico.Get(x => x.codigoservico == this.CodigoServico).FirstOrDefault() == null)
                    {
                        // Reached only when the predicate lookup finds no row with code 28, so
                        // repeated starts leave a single row.
                        repGerenciamentoServico.Adicionar(new gerenciamentoservico
                        {
                            codigoservico = CodigoServico,
                            descricao = "Serviço de exportação KnLogin.",
                            nome = "KnLogin"
                        });

                        repGerenciamentoServico.SaveAll();
                    }

                    // Must precede AcaoPrimeiraExecucao, which receives the primeiraExecucao
                    // loaded here.
                    CarregarParametros();
                }

                //Verifica se é primeira execução e aplica a ação
                cp.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                //Tratamento de exceção no construtor não está acontecendo da forma correta, por está motivo estou registrando no Windows log
                String Message = ex.Message == null ? "" : ex.Message;
                String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                String Stacktrace = ex.StackTrace == null ? "" : ex.StackTrace;
                String ConnString = ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString;
                // Same masking as the other services: "Pwd=abc;" becomes "Pwd=******;" before the
                // entry is written.
                ConnString = ConnString == null ? "" : Regex.Replace(ConnString, @"(password|pwd)\s*=\s*[^;]*", "$1=******", RegexOptions.IgnoreCase);
                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, String.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}", Message, InnerException, Stacktrace, ConnString), EventLogEntryType.Error);

                // Rethrown after logging so construction still fails for the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Builds its own ConsultaParametro on each call, so it can be repeated to refresh values;
        /// here the interval defaults to 10 minutes.
        /// </summary>
        public void CarregarParametros()
        {
            ConsultaParametro cp = new ConsultaParametro();

            logDebug = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            // Passes an extra false after the default, as the other services do for this
            // parameter.
            primeiraExecucao = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true",false);
            TempoPadraoProcessamento = (int)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "10");

            // Boolean, default false.
            ProcessoSimultaneoDeRegistro = (bool)cp.RetornaValor(CodigoServico, Enums.enuFormatoCampo.Boolean, "ProcessoSimultaneoDeRegistro", "Quando ativo processa dados pendentes de várias tabelas ao mesmo tempo.", "false");
        }
        #region Atributos
        public Boolean logDebug { get; set; }
        public Boolean logError { get; set; }
        public Boolean logWarning { get; set; }
        public Boolean logSQL { get; set; }
        public Boolean primeiraExecucao { get; set; }
        public Int32 TempoPadraoProcessamento { get; set; }
        public Boolean ProcessoSimultaneoDeRegistro { get; set; }
        
        #endregion
    }
}
