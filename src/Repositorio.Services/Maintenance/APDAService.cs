/*
 * Registers service code 4 in the maintenance registry and loads its settings. The constructor
 * sets the code, has the maintenance schema checked, adds a registry row if none exists, and loads
 * parameters. Only then does it run the first-execution action, which takes the loaded
 * primeiraExecucao flag. A failure in any of these steps is written to the Windows event log with
 * the connection password masked and then rethrown, so construction fails. The properties are
 * plain holders that CarregarParametros fills.
 */
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;

namespace Repositorio.Services.Maintenance
{
    public class APDAService : Enums
    {
        /// <summary>
        /// Key for the registry row and for every parameter read and first-run check below.
        /// </summary>
        public int CodigoServico;

        public APDAService(string pEventoWindowsLog, string pEventoWindowsFonte)
        {
            try
            {
                #region Verificar Código do serviço e Manutenção
                // Assigned first because the registry lookup, CarregarParametros and
                // AcaoPrimeiraExecucao all key on this value.
                CodigoServico = 4;

                var consultaParametro = new ConsultaParametro();
                //verificar se existe o esquema manutenção
                consultaParametro.VerificarSchemaManutencao();

                //verificar se o código do serviço existe na manutenção
                using (var repositorio = new gerenciamentoservicoRepositorio())
                {
                    // The row is added only when absent; an existing row is left as is, so later
                    // edits to the description or name here do not reach it.
                    if (repositorio.Get(x => x.codigoservico == CodigoServico).FirstOrDefault() == null)
                    {
                        repositorio.Adicionar(new gerenciamentoservico
                        {
                            codigoservico = CodigoServico,
                            descricao = "Serviço para processamento de documentos emitidos no Dratevio.",
                            nome = "APDAService"
                        });
                        repositorio.SaveAll();
                    }

                    // Must run before AcaoPrimeiraExecucao, which receives primeiraExecucao;
                    // called earlier, it would get the field's default false rather than the
                    // stored value.
                    CarregarParametros();
                }
                //Verificar se é a primeira vez que o serviço é executado.
                consultaParametro.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
                #endregion
            }
            catch (Exception ex)
            {
                // Null parts become empty strings so the formatted event text always has all four
                // slots.
                string Message = ex.Message == null ? "" : ex.Message;
                string InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                // The connection string goes into the event text only after OcultarSenha masks its
                // password.
                string ConexaoString = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}",
                    Message, InnerException, StackTrace, ConexaoString), EventLogEntryType.Error);

                // Rethrown after logging, so the caller sees the constructor fail.
                throw ex;
            }
        }

        /// <summary>
        /// Case-insensitive match of "password" or "pwd", optional spaces around "=", and the value
        /// up to the next ";". The matched key keeps its casing via $1. Example: "Host=db;Password
        /// = abc;User=u" becomes "Host=db;Password=***;User=u". Null returns null.
        /// </summary>
        private static string OcultarSenha(string pConexao)
        {
            if (pConexao == null)
                return null;
            return Regex.Replace(pConexao, @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");
        }

        #region 1. Atributos

        private bool _logDebug;
        public bool logDebug
        {
            get { return _logDebug; }
            set { _logDebug = value; }
        }

        private bool _logError;
        public bool logError
        {
            get { return _logError; }
            set { _logError = value; }
        }

        private bool _logWarning;
        public bool logWarning
        {
            get { return _logWarning; }
            set { _logWarning = value; }
        }

        private bool _logSQL;
        public bool logSQL
        {
            get { return _logSQL; }
            set { _logSQL = value; }
        }
        /// <summary>
        /// Passed to AcaoPrimeiraExecucao right after loading.
        /// </summary>
        private bool _primeiraExecucao;
        public bool primeiraExecucao
        {
            get { return _primeiraExecucao; }
            set { _primeiraExecucao = value; }
        }

        /// <summary>
        /// In minutes, per the description stored with the parameter.
        /// </summary>
        private int _TempoPadraoProcessamento;
        public int TempoPadraoProcessamento
        {
            get { return _TempoPadraoProcessamento; }
            set { _TempoPadraoProcessamento = value; }
        }

        /// <summary>
        /// Integer codes built from a list parameter in CarregarParametros.
        /// </summary>
        private List<int> _TipoInclusaoProcessar;
        public List<int> TipoInclusaoProcessar
        {
            get { return _TipoInclusaoProcessar; }
            set { _TipoInclusaoProcessar = value; }
        }

        private string _EDIWS_RaizUrl;
        public string EDIWS_RaizUrl
        {
            get { return _EDIWS_RaizUrl; }
            set { _EDIWS_RaizUrl = value; }
        }

        #endregion

        /// <summary>
        /// Each read passes the service code, a field format, the parameter name, a description and
        /// default text. The result is cast directly to bool, int or string, so the returned object
        /// must already be of that type or the cast throws.
        /// </summary>
        public void CarregarParametros()
        {
            var consultaParametro = new ConsultaParametro();

            //log
            logDebug = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");

            logError = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");

            logWarning = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");

            logSQL = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");

            primeiraExecucao = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);

            TempoPadraoProcessamento = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "10");

            // Every returned entry goes through Convert.ToInt32. An entry that cannot convert
            // throws, and inside the constructor that failure is logged and rethrown.
            TipoInclusaoProcessar = consultaParametro
                .RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoProcessar", "Lista dos códigos dos tipos de inclusão que seram processados.", "4")
                .Select(x => Convert.ToInt32(x))
                .ToList();

            // Cast to string; a null result stays null.
            EDIWS_RaizUrl = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "EDIWS_RaizUrl", "Endereço onde está instalado o EDIWS.", "http://localhost/");
            
        }

        
    }
}
