/*
 * Registers an averbação maintenance service under code 3 and loads its runtime settings from the
 * parameter store. The constructor checks the maintenance schema and inserts the service's
 * gerenciamentoservico row when none exists. It then reads the parameters through
 * CarregarParametros and only after that runs the first-execution action, which needs
 * primeiraExecucao already loaded. Any failure is written to the Windows event log with the
 * connection string's password masked, then rethrown to the caller.
 */
using System;
using System.Configuration;
using System.Linq;
using Repositorio.DAL.Repositorios;
using Repositorio.Util;

namespace Repositorio.Services.Maintenance
{
    public class AverbacaoService : Enums
    {
        /// <summary>
        /// Key of this service's gerenciamentoservico row and of all its parameters. Every
        /// parameter lookup depends on it, so the constructor assigns it before anything else.
        /// </summary>
        public int CodigoServico;

        public AverbacaoService(string pEventoWindowsLog, string pEventoWindowsFonte)
        {
            try
            {
                CodigoServico = 3;

                ConsultaParametro c = new ConsultaParametro();

                c.VerificarSchemaManutencao();

                // The repository stays open while the parameters are loaded and is disposed when
                // the using block ends.
                using (gerenciamentoservicoRepositorio repGerenciamento = new gerenciamentoservicoRepositorio())
                {
                    // The row is created only when no row carries this code, so constructing the
                    // service repeatedly adds no duplicate registrations.
                    if (repGerenciamento.Get(x => x.codigoservico == CodigoServico).FirstOrDefault() == null)
                    {
                        repGerenciamento.Adicionar(new Repositorio.Entidades.Repositorios.gerenciamentoservico()
                        {
                            codigoservico = CodigoServico,
                            descricao = "Serviço para averbação de documentos automática.",
                            nome = "AverbacaoService"
                        });

                        repGerenciamento.SaveAll();
                    }

                    CarregarParametros();
                }

                // Must run after CarregarParametros, because primeiraExecucao stays false until it
                // is read.
                c.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                string msg = ex.Message == null ? "" : ex.Message;
                string inner = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string stack = ex.StackTrace == null ? "" : ex.StackTrace;
                string conn = ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString;
                // Case-insensitively replaces each password or pwd value up to the next semicolon.
                // For example, "Server=s;Pwd=abc;" becomes "Server=s;Pwd=***;", so the secret is
                // not written to the event log.
                conn = System.Text.RegularExpressions.Regex.Replace(conn ?? "", @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");

                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte,
                    $"Message: {msg};\r\n InnerException: {inner};\r\n StackTrace: {stack};\r\n Conexao: {conn}");

                throw ex;
            }
        }

        /// <summary>
        /// Passes each setting's name, description and default text to RetornaValor. Each result is
        /// unboxed by a direct cast, which throws InvalidCastException if the returned object has a
        /// different type. The method is public and can be called again to refresh the properties.
        /// </summary>
        public void CarregarParametros()
        {
            ConsultaParametro c = new ConsultaParametro();

            logDebug = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            primeiraExecucao = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);
            TempoPadraoProcessamento = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "10");
            DiasAnterior = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "DiasAnterior", "Por padrão este campo será definido com o valor 60, ou seja serão buscados os registros de 60 dias atrás até o dia atual.", "60");
            MinutosInclusao = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "MinutosInclusao", "Por padrão este campo será definido com o valor 10 ou seja serão buscados os registros incluidos após 10 minutos.", "10");
            UrlAverbacao = (string)c.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlAverbacao", "Endereço onde está instalado o EDIWS Averbação.", "http://localhost/DrateVio/EDIWS/Averbacao.asmx");
        }

        public bool logDebug { get; set; }
        public bool logError { get; set; }
        public bool logWarning { get; set; }
        public bool logSQL { get; set; }
        public bool primeiraExecucao { get; set; }
        public int TempoPadraoProcessamento { get; set; }
        public int DiasAnterior { get; set; }
        public int MinutosInclusao { get; set; }
        public string UrlAverbacao { get; set; }
    }
}
