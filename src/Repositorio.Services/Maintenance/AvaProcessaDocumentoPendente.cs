/*
 * Registers service code 12 in the service-management table if it is missing, and loads its
 * logging, timing and look-back settings from stored parameters. The constructor runs the
 * maintenance-schema check, then checks for and inserts the row inside a using block that disposes
 * the repository, then loads the parameters, and finally passes primeiraExecucao to
 * AcaoPrimeiraExecucao. No context can be passed in, so every ConsultaParametro and repository
 * here is built with its parameterless constructor. Construction failures are written to the
 * Windows event log with the password masked and are rethrown.
 */
using System;
using System.Linq;
using System.Configuration;
using System.Reflection.Emit;
using Repositorio.Entidades.Repositorios;
using Repositorio.Entidades;
using System.Diagnostics;
using System.Text.RegularExpressions;
using Repositorio.Util;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.DAL.Repositorios;

namespace Repositorio.Services.Maintenance
{
    public class AvaProcessaDocumentoPendente : Enums
    {
        public int CodigoServico;

        public AvaProcessaDocumentoPendente(string pEventoWindowsLog, string pEventoWindowsFonte)
        {
            try
            {
                CodigoServico = 12;

                ConsultaParametro cp = new ConsultaParametro();

                cp.VerificarSchemaManutencao();

                using (gerenciamentoservicoRepositorio repGerenciamentoServico = new gerenciamentoservicoRepositorio())
                {
                    // Looks the row up with a predicate on codigoservico and takes the first
                    // match. Null means none exists, so the row is added and saved only once.
                    if (repGerenciamentoServico.Get(x => x.codigoservico == CodigoServico).FirstOrDefault() == null)
                    {
                        repGerenciamentoServico.Adicionar(new gerenciamentoservico
                        {
                            codigoservico = CodigoServico,
                            descricao = "Serviço para processamento de notas fiscais simples.",
                            nome = "AvaProcessaDocumentoPendente"
                        });

                        repGerenciamentoServico.SaveAll();
                    }

                    // Runs before AcaoPrimeiraExecucao so the flag holds its stored value rather
                    // than the default false.
                    CarregarParametros();
                }

                cp.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception _e)
            {
                string erro = _e.Message == null ? "" : _e.Message;
                string erroInterno = _e.InnerException == null ? "" : _e.InnerException.ToString();
                string pilha = _e.StackTrace == null ? "" : _e.StackTrace;
                // Masks password or pwd values case-insensitively up to the next semicolon; for
                // example, "Pwd=abc;" becomes "Pwd=***;".
                string strconn = Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString ?? "", @"(?i)(password|pwd)\s*=[^;]*", "$1=***");

                EventoWindows.GravarEvento(
                    pEventoWindowsLog,
                    pEventoWindowsFonte,
                    string.Format(@"Message: {0};
 InnerException: {1};
 StackTrace: {2};
 Conexao: {3}", erro, erroInterno, pilha, strconn),
                    EventLogEntryType.Error,
                    null
                    );

                throw _e;
            }
        }

        /// <summary>
        /// Builds a fresh ConsultaParametro on each call and overwrites the properties with the
        /// values stored for code 12, casting each returned object. A stored value of another type
        /// makes the cast throw.
        /// </summary>
        public void CarregarParametros()
        {
            ConsultaParametro cp = new ConsultaParametro();

            logDebug = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false", 0);
            logError = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true", 0);
            logWarning = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true", 0);
            logSQL = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false", 0);
            primeiraExecucao = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false, 0);

            // Default "10", higher than the "1" used by the other services; per its description,
            // the unit is minutes between turns.
            TempoPadraoProcessamento = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "10", 0);

            // Default "60". Per its description, this covers records from 60 days back up to
            // today.
            DiasAnterior = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "DiasAnterior", "Por padrão este campo será definido com o valor 60, ou seja serão buscados os registros de 60 dias atrás até o dia atual.", "60", 0);

            // Default "10"; its description refers to records included after 10 minutes.
            MinutosInclusao = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "MinutosInclusao", "Por padrão este campo será definido com o valor 10 ou seja serão buscados os registros incluidos após 10 minutos.", "10", 0);
        }

        public bool logDebug { get; set; }

        public bool logError { get; set; }

        public bool logWarning { get; set; }

        public bool logSQL { get; set; }

        public bool primeiraExecucao { get; set; }

        public int TempoPadraoProcessamento { get; set; }

        public int DiasAnterior { get; set; }

        public int MinutosInclusao { get; set; }
    }
}
