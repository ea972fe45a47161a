/*
 * Registers the service described as generating an e-mail queue and loads its settings into public
 * properties. Unlike the other two maintenance services, it takes no external context:
 * ConsultaParametro and the repository are created with their parameterless constructors. The
 * constructor checks the schema, adds the service row under CodigoServico if none exists, loads
 * the parameters inside the repository's using block, and then runs the first-run action. Failures
 * are written to the Windows event log with the connection password removed and then thrown again.
 */
using System;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using System.Configuration;
using Repositorio.DAL.Repositorios.Base;
using System.Diagnostics;
using System.Data.Common;

namespace Repositorio.Services.Maintenance
{
    public class MelbeLixAutomatico : Enums
    {
        /// <summary>
        /// Service key used both for the registration row and for every parameter lookup. It is set
        /// as the first step of the constructor.
        /// </summary>
        public int CodigoServico;

        public MelbeLixAutomatico(string pEventoWindowsLog, string pEventoWindowsFonte)
        {
            try
            {
                //Código serviço
                CodigoServico = 24;

                // This instance handles only the schema check and the final first-run action.
                // CarregarParametros creates its own.
                ConsultaParametro consultaParametro = new ConsultaParametro();
                consultaParametro.VerificarSchemaManutencao();

                //Verifica se serviço existe
                using (gerenciamentoservicoRepositorio gerenciamentoservicoRepositorio = new gerenciamentoservicoRepositorio())
                {                    
                    //Caso o serviço não exista, o mesmo será adicionado ao banco e deve ser criado o seu schema.
                    if (gerenciamentoservicoRepositorio.Get(x => x.codigoservico == CodigoServico).FirstOrDefault() == null)
                    {
                        // Added only when no row with this code is found, so construction is
                        // repeatable.
                        gerenciamentoservicoRepositorio.Adicionar(new gerenciamentoservico
                        {
                            codigoservico = CodigoServico,
                            descricao = "Serviço para gerar fila de e-mail.",
                            nome = "MelbeLixAutomatico"
                        });
                        gerenciamentoservicoRepositorio.SaveAll();
                    }

                    // Parameters are loaded while the repository is still open. The using block
                    // disposes it right after this call and before AcaoPrimeiraExecucao runs.
                    this.CarregarParametros();
                }

                // primeiraExecucao is only meaningful here because CarregarParametros has just
                // assigned it.
                consultaParametro.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                string msg = ex.Message == null ? "" : ex.Message;
                string msgInner = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string msgStackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                // A ConnDB connection string must be configured. Otherwise this line throws inside
                // the handler and no event is written.
                DbConnectionStringBuilder conexaoSemSenha = new DbConnectionStringBuilder { ConnectionString = ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString };
                // Key lookup is case-insensitive, so any casing of password or pwd is removed
                // before the string is logged.
                conexaoSemSenha.Remove("password");
                conexaoSemSenha.Remove("pwd");
                string msgConnection = conexaoSemSenha.ConnectionString;

                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}", msg,msgInner, msgStackTrace, msgConnection), EventLogEntryType.Error);

                // Rethrown after logging, so a failed setup stops construction.
                throw ex;
            }
        }

        /// <summary>
        /// Always reads through a new parameterless ConsultaParametro. Unlike the other services,
        /// it does not read AtualizarInformacoesServico or call SetAtualizarInformacoesServico.
        /// </summary>
        public void CarregarParametros()
        {
            ConsultaParametro consultaParametro = new ConsultaParametro();

            // Each result is cast directly, so the object returned for a Boolean, Integer or
            // Varchar parameter must already be a bool, int or string.
            logDebug = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            primeiraExecucao = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);
            // Default interval is 1 minute between processing turns.
            TempoPadraoProcessamento = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer , "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "1");
            // Default is an empty string, so no base folder is set until one is configured.
            CaminhoBase = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "CaminhoBase", "Caminho padrão para gerar arquivos.", "");            
            CaminhoSistema = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "CaminhoSistema", "Caminho do sistema JetClass.", @"C:\JetClass");         
            // This parameter is registered with an empty description as well as an empty default.
            EmailRetorno = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "EmailRetorno", "", "");
            // According to its description, 0 (the default) leaves generated files out of the
            // arquivodigital table. Any other value is taken as the digital file type code under
            // which every generated file is recorded.
            TipoArquivoDigital = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer , "TipoArquivoDigital", "Padrão 0, Código do tipo de arquivo digital quando informado irá incluir todo arquivo gerado na tabela 'arquivodigital'.", "0");
            // The default is a localhost web service address, the same default used by the
            // distribution XML service.
            AvaWebRPT_Url = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "AvaWebRPT_Url", "Url do WS AvaWebRPT.", "http://localhost/dratevio/ediws/WebRPT.asmx");
        }

        public bool logDebug { get; set; }
        public bool logError { get; set; }
        public bool logWarning { get; set; }
        public bool logSQL { get; set; }
        public bool primeiraExecucao { get; set; }
        public int TempoPadraoProcessamento { get; set; }
        public string CaminhoBase { get; set; }
        public string CaminhoSistema { get; set; }
        public string EmailRetorno { get; set; }
        public int TipoArquivoDigital { get; set; }
        public string AvaWebRPT_Url { get; set; }
    }
}
