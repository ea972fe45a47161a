/*
 * Registers the MDService in the service management table and loads its configuration parameters
 * from the database into public properties. The constructor checks the maintenance schema and
 * inserts the service row with its code, name and description if none exists. It then loads the
 * parameters and passes the loaded primeiraExecucao value to AcaoPrimeiraExecucao, so that flag
 * must be read before the call. Construction failures are written to the Windows event log with
 * the connection password masked, and the exception is then rethrown.
 */
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using System;
using System.Configuration;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;

namespace Repositorio.Services.Maintenance
{
    public class MDService : Maintenance.Enums
    {
        public int CodigoServico;
        public MDService(string pEventoWindowsLog, string pEventoWindowsFonte)
        {
            try
            {
                CodigoServico = (int)Enums.enuCodigoServico.MDService;
                ConsultaParametro consulta = new ConsultaParametro();
                //Verifica se as procedures de manutenção existem se não cria as mesmas.
                consulta.VerificarSchemaManutencao();
                //Verifica se o código do serviço não existe no banco de dados.
                using (gerenciamentoservicoRepositorio repositorio = new gerenciamentoservicoRepositorio())
                {
                    // Inserts only when no row has this service code, so repeated starts do not
                    // add duplicate rows.
                    if (repositorio.Get(x => x.codigoservico == CodigoServico).FirstOrDefault() == null)
                    {
                        repositorio.Adicionar(new gerenciamentoservico
                        {
                            codigoservico = CodigoServico,
                            descricao = "Serviço para buscar os documentos de Manifestação destinatário e confirmar a operação automaticamente.",
                            nome = "MDService"
                        });
                        repositorio.SaveAll();
                    }
                    CarregarParametros();
                }
                consulta.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                String Message = ex.Message == null ? "" : ex.Message;
                String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                String StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                String Conexao = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, $@"Message: {Message};
 InnerException: {InnerException};
 StackTrace: {StackTrace};
 Conexao: {Conexao}", EventLogEntryType.Error, null);
                // Rethrown so that a service which fails to initialize is not constructed.
                throw ex;
            }
        }
        /// <summary>
        /// Reads each setting by service code, field format, name and description, with a default
        /// given as text, and casts the returned object to the property's type. A returned value of
        /// another type makes the cast throw InvalidCastException.
        /// </summary>
        public void CarregarParametros()
        {
            ConsultaParametro consulta = new ConsultaParametro();
            logDebug = (bool)consulta.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)consulta.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)consulta.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)consulta.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            primeiraExecucao = (bool)consulta.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);
            logArquivo = (bool)consulta.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logArquivo", "Habilita a gravação do log em arquivo.", "false");
            nomeArquivoLog = (string)consulta.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "nomeArquivoLog", "Nome do arquivo de log.", "logCleanService");
            CaminhoLog = (string)consulta.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "CaminhoLog", "Local para gravação do log de arquivo.", @"C:\Temp");
            // Interval between processing rounds, in minutes according to its description, with 15
            // as the default.
            TempoPadraoProcessamento = (int)consulta.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "15");
            UrlWSDrateviovirtual2 = (string)consulta.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "UrlWSDrateviovirtual2", "Endereço onde está instalado o EDIWS DratevioVirtual2.", "http://localhost/DrateVio/EDIWS/DrateVioVirtual2.asmx");
        }

        /// <summary>
        /// Replaces any Password or Pwd value with **** before the connection string reaches the
        /// event log, and returns an empty string when the builder cannot parse it.
        /// </summary>
        private static string OcultarSenha(string conexao)
        {
            try
            {
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder { ConnectionString = conexao };
                foreach (string chave in new[] { "Password", "Pwd" })
                    if (builder.ContainsKey(chave))
                        builder[chave] = "****";
                return builder.ConnectionString;
            }
            catch (ArgumentException)
            {
                return "";
            }
        }

        /// <summary>
        /// These hold the type defaults (false, null, 0) until CarregarParametros fills them. The
        /// constructor calls it once, and calling it again reloads every value from the database.
        /// </summary>
        public bool logDebug { get; set; }
        public bool logError { get; set; }
        public bool logWarning { get; set; }
        public bool logSQL { get; set; }
        public bool primeiraExecucao { get; set; }
        public bool logArquivo { get; set; }
        public string nomeArquivoLog { get; set; }
        public string CaminhoLog { get; set; }
        public int TempoPadraoProcessamento { get; set; }
        public string UrlWSDrateviovirtual2 { get; set; }
    }
}
