/*
 * Holds the settings of the PDF-generating web service, service code 21, and registers that
 * service on first use. The constructor checks the maintenance schema and inserts a
 * gerenciamentoservico row when none has code 21. It then loads the settings through
 * ConsultaParametro and passes the loaded primeiraExecucao flag to AcaoPrimeiraExecucao. Failures
 * are logged to the Windows event log with the password masked, then thrown again.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;

namespace Repositorio.Services.Maintenance
{
    public class AvaWebRPT : Enums
    {
        /// <summary>
        /// Set to 21 before any lookup or parameter read that uses it.
        /// </summary>
        public int CodigoServico;

        public AvaWebRPT(string pEventoWindowsLog, string pEventoWindowsFonte)
        {
            try
            {
                // Unlike the service with code 30, no external context is accepted; every object
                // here uses its parameterless constructor.
                CodigoServico = 21;

                var parametro = new ConsultaParametro();
                parametro.VerificarSchemaManutencao();

                // The repository is disposed when the block ends, after the insert and the
                // parameter load.
                using (var gerenciamentoservicoRep = new gerenciamentoservicoRepositorio())
                {
                    // Looks the row up by a predicate on codigoservico rather than by key,
                    // inserting only when nothing matches.
                    if (gerenciamentoservicoRep.Get(x => x.codigoservico == CodigoServico).FirstOrDefault() == null)
                    {
                        gerenciamentoservicoRep.Adicionar(
                            new gerenciamentoservico
                            {
                                codigoservico = CodigoServico,
                                descricao = "WebService para gerar PDF.",
                                nome = "AvaWebRPT"
                            });

                        gerenciamentoservicoRep.SaveAll();
                    }

                    // Loads settings, including primeiraExecucao, before AcaoPrimeiraExecucao
                    // reads it below.
                    CarregarParametros();
                }

                // The flag was set by CarregarParametros and defaults to true when the parameter
                // is absent.
                parametro.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception e)
            {
                var Message = e.Message == null ? "" : e.Message;
                var InnerException = e.InnerException == null ? "" : e.InnerException.ToString();
                var StackTrace = e.StackTrace == null ? "" : e.StackTrace;
                var conn = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, $"Message: {Message};\r\n InnerException: {InnerException};\r\n StackTrace: {StackTrace};\r\n Conexao: {conn}", EventLogEntryType.Error);

                throw e;
            }
        }

        /// <summary>
        /// Masks "password" or "pwd" values, matched without regard to case, with asterisks before
        /// the connection string is logged; an unparseable string yields an empty string.
        /// </summary>
        private static string OcultarSenha(string conexao)
        {
            try
            {
                var builder = new DbConnectionStringBuilder { ConnectionString = conexao };
                foreach (var chave in new[] { "password", "pwd" })
                    if (builder.ContainsKey(chave))
                        builder[chave] = "*****";
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return "";
            }
        }

        /// <summary>
        /// Reads each setting with its default through a new ConsultaParametro. The casts require
        /// that RetornaValor returns the exact boxed type named by the enuFormatoCampo argument.
        /// </summary>
        public void CarregarParametros()
        {
            var param = new ConsultaParametro();

            #region Parametros do serviço

            logDebug = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            primeiraExecucao = (bool)param.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);

            // Defaults to an empty string; per its description, only a filled value is used as the
            // folder for PDF generation.
            caminhoDiretorioTemporario = (string)param.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "caminhoDiretorioTemporario", "Caso preenchido será utilizado para geração do PDF.", "");
            #endregion
        }


        public bool logDebug { get; set; }
        public bool logError { get; set; }
        public bool logWarning { get; set; }
        public bool logSQL { get; set; }
        public bool primeiraExecucao { get; set; }

        public string caminhoDiretorioTemporario { get; set; }
    }
}
