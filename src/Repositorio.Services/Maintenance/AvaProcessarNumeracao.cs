/*
 * Registers service code 15 in the service-management table when it is absent, and loads its
 * settings. These settings turn processing on or off for each document kind and list the
 * inclusion-type codes each kind accepts. The schema check runs first, the row is inserted only if
 * Find returns null, CarregarParametros fills the properties, and the loaded primeiraExecucao flag
 * then goes to AcaoPrimeiraExecucao. An optional context kept in ctxExterno is shared by the
 * repository and the parameter lookups. Failures are logged to the Windows event log with the
 * password masked and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Configuration;
using System.Reflection.Emit;
using System.Diagnostics;
using System.Text.RegularExpressions;

using Repositorio.Entidades.Repositorios;
using Repositorio.Entidades;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios.Base;
using Repositorio.DAL.Repositorios;
using Repositorio.Util;

namespace Repositorio.Services.Maintenance
{
    public class AvaProcessarNumeracao : Enums
    {
        /// <summary>
        /// Set to 15 before any lookup, because the registration check and each parameter read key
        /// on it.
        /// </summary>
        public int CodigoServico;

        /// <summary>
        /// Null when no context is passed. In that case the repository uses its parameterless
        /// constructor and ConsultaParametro receives null.
        /// </summary>
        private BancoContexto ctxExterno;

        public AvaProcessarNumeracao(string pEventoWindowsLog, string pEventoWindowsFonte, BancoContexto pctxExterno = null)
        {
            gerenciamentoservicoRepositorio repGerenciamentoServico = null;

            try
            {
                ctxExterno = pctxExterno;

                CodigoServico = 15;

                ConsultaParametro cp = new ConsultaParametro(ctxExterno);

                cp.VerificarSchemaManutencao();

                if (ctxExterno == null)
                {
                    repGerenciamentoServico = new gerenciamentoservicoRepositorio();
                }
                else
                {
                    repGerenciamentoServico = new gerenciamentoservicoRepositorio(ctxExterno);
                }

                // Inserts and saves only when no row has key 15, so repeated starts add no
                // duplicates.
                if (repGerenciamentoServico.Find(CodigoServico) == null)
                {
                    repGerenciamentoServico.Adicionar(new gerenciamentoservico
                    {
                        codigoservico = CodigoServico,
                        descricao = "Serviço para trocar numeração dos documentos.",
                        nome = "AvaProcessarNumeracao"
                    });

                    repGerenciamentoServico.SaveAll();
                }

                // Passing null makes CarregarParametros use ctxExterno. It must come before
                // AcaoPrimeiraExecucao so the flag holds its stored value.
                CarregarParametros(null);

                cp.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception _e)
            {
                string erro = _e.Message == null ? "" : _e.Message;
                string erroInterno = _e.InnerException == null ? "" : _e.InnerException.ToString();
                string pilha = _e.StackTrace == null ? "" : _e.StackTrace;
                // Case-insensitive masking of password or pwd values up to the next semicolon; for
                // example, "Password=abc;" becomes "Password=***;".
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
        /// A non-null pctx takes precedence over ctxExterno. Each call re-reads the parameters for
        /// code 15 and overwrites the properties, casting each result. A stored value of a
        /// mismatched type makes the cast throw.
        /// </summary>
        public void CarregarParametros(BancoContexto pctx = null)
        {
            ConsultaParametro cp;

            if (pctx != null)
            {
                cp = new ConsultaParametro(pctx);
            }
            else
            {
                cp = new ConsultaParametro(ctxExterno);
            }

            // Read and applied through SetAtualizarInformacoesServico before the other reads, so
            // that setting is in place for them.
            AtualizarInformacoesServico = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "AtualizarInformacoesServico", "Atualiza as descrições e agrupadores dos parâmetros do serviço.", "true", false, 0);
            cp.SetAtualizarInformacoesServico(CodigoServico, AtualizarInformacoesServico);

            logDebug = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false", 0);
            logError = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true", 0);
            logWarning = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true", 0);
            logSQL = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false", 0);
            primeiraExecucao = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false, 0);

            // The unit depends on TipoIntervaloProcessamento. With both defaults at "1" the
            // interval is 1 minute; a type of 2 makes it 1 second, per the two descriptions.
            TempoPadraoProcessamento = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos/segundos) entre cada turno de processamento do serviço.", "1", 0);
            TipoIntervaloProcessamento = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TipoIntervaloProcessamento", "Tipo de intervalo entre cada turno de processamento do serviço, 1 - Minutos ou 2 - Segundos.", "1", 0);
            EDIWS_RaizUrl = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "EDIWS_RaizUrl", "Endereço onde está instalado o EDIWS.", @"http://localhost/", 0);

            processarConhecimento = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarConhecimento", "Habilita o processamento do conhecimento.", "true", 0);
            processarNotaFiscalSaida = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarNotaFiscalSaida", "Habilita o processamento de nota fiscal saída.", "true", 0);
            // Service-invoice processing defaults to "false", while the other three document kinds
            // default to "true".
            processarNotaFiscalServico = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarNotaFiscalServico", "Habilita o processamento de nota fiscal serviço.", "false", 0);
            processarManifesto = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarManifesto", "Habilita o processamento do manifesto.", "true", 0);

            // Each list element goes through Convert.ToInt32, so a single non-numeric text entry
            // makes the whole load throw. If the default "9" comes back as one item, the list is
            // [9].
            TipoInclusaoConhecimento = cp.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoConhecimento", "Lista de códigos do tipo de inclusão do conhecimento que será processado.", "9", "TipoInclusao").Select(x => Convert.ToInt32(x)).ToList();
            TipoInclusaoNotaFiscalSaida = cp.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoNotaFiscalSaida", "Lista de códigos do tipo de inclusão de nota fiscal de saída que será processada.", "9", "TipoInclusao").Select(x => Convert.ToInt32(x)).ToList();
            TipoInclusaoNotaFiscalServico = cp.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoNotaFiscalServico", "Lista de códigos do tipo de inclusão de nota fiscal de serviço que será processado.", "7", "TipoInclusao").Select(x => Convert.ToInt32(x)).ToList();
            TipoInclusaoManifesto = cp.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoManifesto", "Lista de códigos do tipo de inclusão do manifesto que será processado.", "4", "TipoInclusao").Select(x => Convert.ToInt32(x)).ToList();

            // Default "1". Per its description, this covers records from 1 day back up to today.
            DiaAnteriorProcessarDocumento = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "DiaAnteriorProcessarDocumento", "Por padrão este campo será definido com o valor 1, ou seja serão buscados os registros de 1 dia atrás até o dia atual.", "1", 0);

            // Its description gives it as the minutes between parameter reloads, default "5".
            TempoPadraoParametrosRecarregar = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoParametrosRecarregar", "Intervalo (em minutos) para recarregar os parametros do serviço.", "5", 0);
        }

        public bool logDebug { get; set; }

        public bool logError { get; set; }

        public bool logWarning { get; set; }

        public bool logSQL { get; set; }

        public bool primeiraExecucao { get; set; }

        public int TempoPadraoProcessamento { get; set; }

        public int TipoIntervaloProcessamento { get; set; }

        public string EDIWS_RaizUrl { get; set; }

        public bool processarConhecimento { get; set; }

        public bool processarNotaFiscalSaida { get; set; }

        public bool processarNotaFiscalServico { get; set; }

        public bool processarManifesto { get; set; }

        /// <summary>
        /// Filled from the parameter of the same name; each entry is an inclusion-type code for the
        /// conhecimento document kind.
        /// </summary>
        public List<int> TipoInclusaoConhecimento { get; set; }

        public List<int> TipoInclusaoNotaFiscalSaida { get; set; }

        public List<int> TipoInclusaoNotaFiscalServico { get; set; }

        public List<int> TipoInclusaoManifesto { get; set; }

        public int DiaAnteriorProcessarDocumento { get; set; }

        public int TempoPadraoParametrosRecarregar { get; set; }

        public bool AtualizarInformacoesServico { get; set; }
    }
}
