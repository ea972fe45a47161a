/*
 * Registers a table-maintenance service under code 2 and loads its timing and logging settings.
 * The caller may supply a database context. When one is given, the parameter lookup and the
 * registration repository both use it; otherwise each opens its own. The constructor checks the
 * schema, inserts the service row if a key lookup finds none, loads the parameters, then runs the
 * first-execution action with the loaded primeiraExecucao flag. Failures are logged to the Windows
 * event log with the password masked and rethrown.
 */
using System;
using System.Configuration;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using System.Collections.Generic;

namespace Repositorio.Services.Maintenance
{
    public class CleanService : Enums
    {
        /// <summary>
        /// Fixed at 2 in the constructor and used as the key for the registration row and for every
        /// parameter read.
        /// </summary>
        public int CodigoServico;

        /// <summary>
        /// Optional shared context, kept so later CarregarParametros calls can reuse it. When it is
        /// null, ConsultaParametro and the repository are built without one.
        /// </summary>
        private DAL.Contexto.BancoContexto ctxExterno;

        public CleanService(string pEventoWindowsLog, string pEventoWindowsFonte, DAL.Contexto.BancoContexto pctxExterno = null)
        {
            gerenciamentoservicoRepositorio repGerenciamento = null;
            try
            {
                ctxExterno = pctxExterno;

                CodigoServico = 2;

                var c = new ConsultaParametro(ctxExterno);

                c.VerificarSchemaManutencao();

                // The repository joins the caller's context only when one was supplied, so
                // registration and parameter reads share it.
                if (ctxExterno == null)
                    repGerenciamento = new gerenciamentoservicoRepositorio();
                else
                    repGerenciamento = new gerenciamentoservicoRepositorio(ctxExterno);

                // Find looks up by key, so the row is inserted and saved only when no row has this
                // code.
                if (repGerenciamento.Find(CodigoServico) == null)
                {
                    repGerenciamento.Adicionar(new gerenciamentoservico()
                    {
                        codigoservico = CodigoServico,
                        descricao = "Serviço para manuteção de tabelas.",
                        nome = "AvaCleanService"
                    });

                    repGerenciamento.SaveAll();
                }

                CarregarParametros();

                // Runs only after CarregarParametros has set primeiraExecucao from the stored
                // value.
                c.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                string msg = ex.Message == null ? "" : ex.Message;
                string inner = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string stack = ex.StackTrace == null ? "" : ex.StackTrace;
                string conn = ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString;
                // Masks password or pwd values case-insensitively. For example, "Password =
                // x;User=u" becomes "Password=***;User=u" before it is logged.
                conn = System.Text.RegularExpressions.Regex.Replace(conn ?? "", @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");

                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte,
                    $"Message: {msg};\r\n InnerException: {inner};\r\n StackTrace: {stack};\r\n Conexao: {conn}");

                throw ex;
            }
        }

        /// <summary>
        /// A context passed here takes precedence over the one given at construction, so a caller
        /// can reload parameters on another context. If neither exists, ConsultaParametro receives
        /// null.
        /// </summary>
        public void CarregarParametros(DAL.Contexto.BancoContexto pctx = null)
        {
            ConsultaParametro c = null;

            if (pctx != null)
                c = new ConsultaParametro(pctx);
            else
                c = new ConsultaParametro(ctxExterno);

            // Read first and handed to SetAtualizarInformacoesServico together with three
            // parameter names, before any other setting is loaded.
            AtualizarInformacoesServico = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "AtualizarInformacoesServico", "Atualiza as descrições e agrupadores dos parâmetros do serviço.", "true", false);
            c.SetAtualizarInformacoesServico(CodigoServico, AtualizarInformacoesServico, new List<string>() { "logArquivo", "nomeArquivoLog", "CaminhoLog" });

            logDebug = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            primeiraExecucao = (bool)c.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);
            TempoPadraoProcessamento = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "15");
            // Reload interval in minutes, per its description, with a default of 5. The processing
            // interval above defaults to 15.
            TempoPadraoParametrosRecarregar = (int)c.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoParametrosRecarregar", "Intervalo (em minutos) para recarregar os parametros do serviço.", "5");
        }

        public bool logDebug { get; set; }
        public bool logError { get; set; }
        public bool logWarning { get; set; }
        public bool logSQL { get; set; }
        public bool primeiraExecucao { get; set; }
        public int TempoPadraoProcessamento { get; set; }
        public int TempoPadraoParametrosRecarregar { get; set; }
        public bool AtualizarInformacoesServico { get; set; }
    }
}
