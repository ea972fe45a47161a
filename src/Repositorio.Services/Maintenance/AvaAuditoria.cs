/*
 * Registers the audit service in the maintenance tables and loads its settings from the database
 * into public properties. The constructor checks the maintenance schema and adds the service row
 * under CodigoServico if Find returns nothing. It then fills every property through
 * CarregarParametros and passes the resulting first-run flag to AcaoPrimeiraExecucao. Every query
 * goes through the optional context kept in ctxExterno. If any step fails, the error is written to
 * the Windows event log with a password-free copy of the connection string and thrown again, so
 * the caller never receives a half-built instance.
 */
using System;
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
    public class AvaAuditoria : Enums
    {
        /// <summary>
        /// Key for both the service row and every parameter read. It is assigned in the constructor
        /// before the first query that uses it.
        /// </summary>
        public int CodigoServico;
        /// <summary>
        /// Context supplied by the caller, or null. The constructor's queries use it, and so does
        /// CarregarParametros when it is called without a context of its own.
        /// </summary>
        private BancoContexto ctxExterno;

        public AvaAuditoria(string pEventoWindowsLog, string pEventoWindowsFonte , BancoContexto pctxExterno = null)
        {
            gerenciamentoservicoRepositorio oGerenciamentoServicoRepositorio = null;

            try
            {
                ctxExterno = pctxExterno;

                CodigoServico = 19;

                // The schema check runs before the service table is queried, so it also happens on
                // the run that first registers the service.
                ConsultaParametro consultaParametro = new ConsultaParametro(ctxExterno);
                consultaParametro.VerificarSchemaManutencao();             

                //Verifica se serviço existe
                if (ctxExterno == null)
                { oGerenciamentoServicoRepositorio = new gerenciamentoservicoRepositorio(); }
                else
                { oGerenciamentoServicoRepositorio = new gerenciamentoservicoRepositorio(ctxExterno); }
                                
                //Caso o serviço não exista, o mesmo será adicionado ao banco e deve ser criado o seu schema.
                if (oGerenciamentoServicoRepositorio.Find(CodigoServico) == null)
                {
                    // The row is added only when Find on the code returns null, so repeated starts
                    // do not register the service twice.
                    oGerenciamentoServicoRepositorio.Adicionar(new gerenciamentoservico
                    {
                        codigoservico = CodigoServico,
                        descricao = "Serviço para gerar a auditoria detalhada.",
                        nome = "AvaAuditoria"
                    });
                    // SaveAll commits the new row before any parameter is read for this service
                    // code.
                    oGerenciamentoServicoRepositorio.SaveAll();
                }
                
                //Carrega os parametros do serviço
                this.CarregarParametros();

                // This call must come after CarregarParametros, because primeiraExecucao is only
                // filled in there; before that it still holds the bool default false.
                consultaParametro.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                // Each part falls back to an empty string. The inner exception uses ToString, so
                // its type, message and stack trace all reach the log.
                string msg = ex.Message == null ? "" : ex.Message;
                string msgInner = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string msgStackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                // Requires a ConnDB entry in the application configuration. If it is absent, the
                // indexer returns null and this line throws inside the handler, before anything is
                // logged.
                DbConnectionStringBuilder conexaoSemSenha = new DbConnectionStringBuilder { ConnectionString = ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString };
                // DbConnectionStringBuilder matches keys without regard to case, so both the
                // Password and PWD spellings are removed. Server and user keys stay in the logged
                // text.
                conexaoSemSenha.Remove("password");
                conexaoSemSenha.Remove("pwd");
                string msgConnection = conexaoSemSenha.ConnectionString;

                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}", msg,msgInner, msgStackTrace, msgConnection), EventLogEntryType.Error);

                // After logging, the exception still propagates, so construction fails and the
                // caller sees the error.
                throw ex;
            }
        }

        /// <summary>
        /// Reads all parameters with pctx when one is given, otherwise with ctxExterno. It can be
        /// called again later to refresh the properties in place, for example at the interval held
        /// in TempoPadraoParametrosRecarregar.
        /// </summary>
        public void CarregarParametros(BancoContexto pctx = null)
        {
            ConsultaParametro consultaParametro;

            if (pctx != null )
                consultaParametro = new ConsultaParametro(pctx);
            else
                consultaParametro = new ConsultaParametro(ctxExterno);
            
            //Indica que deve ser atualizado os nomes do parâmetro
            //Ao processar a primeira vez, desmarcar parâmetro abaixito

            AtualizarInformacoesServico = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "AtualizarInformacoesServico", "Atualiza as descrições e agrupadores dos parâmetros do serviço.", "true", false);
            // This flag is read first and passed to SetAtualizarInformacoesServico before any
            // other read, so whatever that setting changes applies to every RetornaValor call that
            // follows.
            consultaParametro.SetAtualizarInformacoesServico(CodigoServico, AtualizarInformacoesServico);       

            logDebug = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            primeiraExecucao = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);
            // Each result is cast straight to the property type. RetornaValor must therefore
            // return a boxed int here, or a boxed bool or string for the other formats, or the
            // cast throws InvalidCastException. The default is given as text, "10", meaning ten
            // minutes.
            TempoPadraoProcessamento = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer , "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "10");
            VersaoDratevio = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "VersaoDratevio", "Versão do sistema dratevio, utilizado para atualizar a estrutura de auditoria.", "", false);
            // This flag and horarioEspecifico share the group named through the Agrupador
            // argument.
            executarHorarioEspecifico = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "executarHorarioEspecifico", "Executa o procedimento de auditoria somente no horário especificado.", "false", Agrupador : "ExecutarHorarioEspecifico");
            // The description expects 24-hour h:mm text, such as the default "2:00". It only
            // applies when executarHorarioEspecifico is true.
            horarioEspecifico = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "horarioEspecifico", "Horário para executar o procedimento de auditoria (formato h24:mm), utilizado somente quando o parâmetro executarHorarioEspecifico for igual a true.", "2:00", Agrupador : "ExecutarHorarioEspecifico");
            excluirRegistroAuditoriaCopia = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "excluirRegistroAuditoriaCopia", "Excluir registro schema autoria_copia após replicar informações.", "true");
            ProcessoSimultaneoDeRegistro = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "ProcessoSimultaneoDeRegistro", "Quando ativo processa dados pendentes de várias tabelas ao mesmo tempo.", "false");
            GravarComandoSQLOrigem = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "GravarComandoSQLOrigem", "Quando ativo gravar o comando SQL que originou a auditoria no banco de dados.", "false");
            TempoPadraoParametrosRecarregar = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer , "TempoPadraoParametrosRecarregar", "Intervalo (em minutos) para recarregar os parametros do serviço.", "5");
        }

        public bool logDebug { get; set; }
        public bool logError { get; set; }
        public bool logWarning { get; set; }
        public bool logSQL { get; set; }
        public bool primeiraExecucao { get; set; }
        public int TempoPadraoProcessamento { get; set; }
        public string VersaoDratevio { get; set; }
        public bool executarHorarioEspecifico { get; set; }
        public string horarioEspecifico { get; set; }
        public bool excluirRegistroAuditoriaCopia { get; set; }
        public bool ProcessoSimultaneoDeRegistro { get; set; }
        public bool GravarComandoSQLOrigem { get; set; }
        public int TempoPadraoParametrosRecarregar { get; set; }
        public bool AtualizarInformacoesServico { get; set; }
    }
}
