/*
 * Writes service log entries to a log table and, depending on flags and arguments, to a text file,
 * the console and the Windows event log. The constructor stores the service code and an optional
 * caller context, then reads four per-service flags once. All GravarLog overloads funnel into the
 * widest one. That overload checks the entry type against the flags, builds a row numbered from a
 * sequence and saves it, swallowing any failure. GravaLog filters SQL text into SQL entries.
 * GravarLogDocumentoAutomatico hands entries for automatic document generation to a database
 * function, also swallowing failures.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;

namespace Repositorio.Services.Maintenance
{
    public class LogIncluir : Enums
    {
        /// <summary>
        /// Gates the text-file write in the main GravarLog; it does not depend on the entry type.
        /// </summary>
        private bool bLogArquivo;
        /// <summary>
        /// These four flags are read once in CarregarParametros. They select which entry types
        /// reach the table and the console.
        /// </summary>
        private bool bLogServicoDebug;
        private bool bLogServicoError;
        private bool bLogServicoWarning;
        private bool bLogServicoSQL;
        private string cNomeArquivo;
        private string cCaminhoLog;
        /// <summary>
        /// Filled lazily on the first entry written to the table, then reused.
        /// </summary>
        private string cHostName;
        private enuCodigoServico nCodigoServico;
        /// <summary>
        /// Optional caller context, used for parameter reads and for some table writes.
        /// </summary>
        private BancoContexto ctxExterno;

        /// <summary>
        /// Flags are read here once; later parameter changes take effect only if CarregarParametros
        /// is called again.
        /// </summary>
        public LogIncluir(enuCodigoServico pCodigoServico, string pEventoWindowsLog, string pEventoWindowsFonte, BancoContexto pCtxExterno = null)
        {
            nCodigoServico = pCodigoServico;
            ctxExterno = pCtxExterno;
            CarregarParametros();
        }

        public void CarregarParametros()
        {
            gerenciamentoservico_parametroRepositorio repositorio = null;
            try
            {
                // With a caller context, the flag reads run on that context instead of a new one.
                if (ctxExterno == null)
                    repositorio = new gerenciamentoservico_parametroRepositorio();
                else
                    repositorio = new gerenciamentoservico_parametroRepositorio(ctxExterno);

                // Each flag is read in its own try. A missing parameter or a value
                // Convert.ToBoolean rejects leaves that flag false without affecting the others.
                // Example: "True" gives true; "1" throws FormatException and gives false.
                try
                { bLogServicoDebug = Convert.ToBoolean(repositorio.Find((int)nCodigoServico, "logDebug").valorparametro); }
                catch { bLogServicoDebug = false; }

                try
                { bLogServicoError = Convert.ToBoolean(repositorio.Find((int)nCodigoServico, "logError").valorparametro); }
                catch (Exception) { bLogServicoError = false; }

                try
                { bLogServicoWarning = Convert.ToBoolean(repositorio.Find((int)nCodigoServico, "logWarning").valorparametro); }
                catch { bLogServicoWarning = false; }

                try
                { bLogServicoSQL = Convert.ToBoolean(repositorio.Find((int)nCodigoServico, "logSQL").valorparametro); }
                catch { bLogServicoSQL = false; }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                repositorio.Dispose();
            }

            // Appends a timestamp suffix when a base name is set, for example "svc" becomes
            // "svc_yyyyMMdd_HHmm.txt" using the current time.
            if (!string.IsNullOrEmpty(cNomeArquivo))
                cNomeArquivo = cNomeArquivo + "_" + DateTime.Now.ToString("yyyyMMdd_HHmm") + ".txt";
        }

        /// <summary>
        /// Same masking as in the service class: "Pwd=abc;" becomes "Pwd=***;", and null returns
        /// null.
        /// </summary>
        private static string OcultarSenha(string pConexao)
        {
            if (pConexao == null)
                return null;
            return Regex.Replace(pConexao, @"(?i)(password|pwd)\s*=\s*[^;]*", "$1=***");
        }

        /// <summary>
        /// Requires a non-null ex, since ex.Message is read unguarded. The entry text stored is the
        /// exception message alone, through the four-argument overload. The full details with the
        /// masked connection go to the event log only when pGravarEvento is true. Returns the
        /// message.
        /// </summary>
        public string GravarLog(enuTipoLog pTipoLog, string pRotina, Exception ex, bool pGravarEvento = false, string pEventoWindowsLog = null, string pEventoWindowsFonte = null)
        {
            string Message = ex.Message == null ? "" : ex.Message;
            string InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
            string StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
            string ConexaoString = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);

            string pMensagem = string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}", Message, InnerException, StackTrace);
            // Resolves to the four-argument string overload, because the third argument is a
            // string, not an Exception.
            GravarLog(pTipoLog, pRotina, Message, null);

            if (pGravarEvento == true)
            {
                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}",
                    Message, InnerException, StackTrace, ConexaoString), EventLogEntryType.Error);
            }

            return Message;
        }

        public void GravarLog(enuTipoLog pTipoLog, string pRotina, string pMensagem, string pContexto)
        {
            // With fourteen arguments this resolves to the next overload, which needs no defaulted
            // parameters; the widest overload is reached from there.
            GravarLog(pTipoLog, pRotina, pMensagem, pContexto, null, null, null, null, null, null, null, null, null, null);
        }

        public void GravarLog(enuTipoLog pTipoLog, string pRotina, string pMensagem, string pContexto, int? pTipoDocumento, int? pGrupo, int? pEmpresa,
            int? pFilial, int? pUnidade, int? pDiferenciadorNumero, int? pSerie, long? pNumeroSequencia, string pCnpjCpfCodigoEmissor, DateTime? pDtEmissao)
        {
            // Sixteen arguments leave the access key and automatic-generation sequence null in the
            // widest overload.
            GravarLog(pTipoLog, pRotina, pMensagem, pContexto, pTipoDocumento, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumeroSequencia, pCnpjCpfCodigoEmissor, pDtEmissao, null, null);
        }

        public void GravarLog(enuTipoLog pTipoLog, string pRotina, string pMensagem, string pContexto, int? pTipoDocumento, int? pGrupo, int? pEmpresa,
            int? pFilial, int? pUnidade, int? pDiferenciadorNumero, int? pSerie, long? pNumeroSequencia, string pCnpjCpfCodigoEmissor, DateTime? pDtEmissao,
            string pChaveAcesso)
        {
            GravarLog(pTipoLog, pRotina, pMensagem, pContexto, pTipoDocumento, pGrupo, pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumeroSequencia, pCnpjCpfCodigoEmissor, pDtEmissao, pChaveAcesso, null, null);
        }

        /// <summary>
        /// Every other GravarLog overload ends here. The outer catch swallows any failure, so
        /// logging never throws to the caller.
        /// </summary>
        public void GravarLog(enuTipoLog pTipoLog, string pRotina, string pMensagem = null, string pContexto = null, int? pTipoDocumento = null, int? pGrupo = null, int? pEmpresa = null,
            int? pFilial = null, int? pUnidade = null, int? pDiferenciadorNumero = null, int? pSerie = null, long? pNumeroSequencia = null, string pCnpjCpfCodigoEmissor = null, DateTime? pDtEmissao = null,
            string pChaveAcesso = null, long? pSeq_GerarDocumentoAutomatico = null, Exception ex = null, string pEventoWindowsLog = null, string pEventoWindowsFonte = null)
        {
            try
            {
                if (bLogArquivo)
                {
                    // Each file line is prefixed with "Data: " and the time formatted as
                    // dd/MM/yyyy - HH:mm:ss.
                    Arquivo.GravarArquivo(cCaminhoLog, cNomeArquivo, "Data: " + DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss") + " - " + pMensagem);
                }

                // An entry reaches the table only when its type's flag is on. Example: a Warning
                // entry with logWarning false is dropped here, apart from the file write above.
                if ((pTipoLog == enuTipoLog.Debug && bLogServicoDebug == true) ||
                    (pTipoLog == enuTipoLog.Error && bLogServicoError == true) ||
                    (pTipoLog == enuTipoLog.SQL && bLogServicoSQL == true) ||
                    (pTipoLog == enuTipoLog.Warning && bLogServicoWarning == true))
                {
                    // SQL entries are stored but not echoed to the console.
                    if ((pTipoLog == enuTipoLog.Debug && bLogServicoDebug == true) ||
                        (pTipoLog == enuTipoLog.Error && bLogServicoError == true) ||
                        (pTipoLog == enuTipoLog.Warning && bLogServicoWarning == true))
                    {
                        Console.Write(pMensagem);
                    }

                    try
                    {
                        // A failed host lookup is ignored, leaving computador null on the row.
                        if (string.IsNullOrEmpty(cHostName))
                            cHostName = Dns.GetHostName();
                    }
                    catch { }

                    logservicoRepositorio repositorioLogServico = null;

                    try
                    {
                        // An exception sends its details, with the masked connection, to the event
                        // log and appends them to the stored message. Example: "Falha" becomes
                        // "Falha", a newline, then "Message: ..., InnerException: ..., StackTrace:
                        // ...". An empty message becomes just the exception block.
                        if (ex != null)
                        {
                            string Message = ex.Message == null ? "" : ex.Message;
                            string InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                            string StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                            string ConexaoString = OcultarSenha(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                            EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}",
                                Message, InnerException, StackTrace, ConexaoString), EventLogEntryType.Error);

                            if (string.IsNullOrEmpty(pMensagem))
                                pMensagem = "";
                            else
                                pMensagem += Environment.NewLine;
                            pMensagem += string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", Message, InnerException, StackTrace);
                        }

                        // The caller's context is used only for non-SQL entries without an
                        // exception; SQL and exception entries use a new repository instance.
                        if (ctxExterno != null && pTipoLog != enuTipoLog.SQL && ex == null)
                            repositorioLogServico = new logservicoRepositorio(ctxExterno);
                        else
                            repositorioLogServico = new logservicoRepositorio();

                        logservico logServico = new logservico();
                        // The row number is requested from the "logservico" sequence in "public"
                        // before the row is filled.
                        logServico.sequencia = repositorioLogServico.Sequence("logservico", "public");
                        logServico.codigoservico = (int)nCodigoServico;
                        logServico.datahora = DateTime.Now;
                        logServico.tipolog = (int)pTipoLog;
                        logServico.rotina = pRotina;
                        logServico.mensagem = pMensagem;
                        // An empty context falls back to the final message text, so contexto is
                        // not left empty when a message exists.
                        if (string.IsNullOrEmpty(pContexto))
                            logServico.contexto = pMensagem;
                        else
                            logServico.contexto = pContexto;
                        logServico.tipodocumento = pTipoDocumento;
                        logServico.grupo = pGrupo;
                        logServico.empresa = pEmpresa;
                        logServico.filial = pFilial;
                        logServico.unidade = pUnidade;
                        logServico.diferenciadornumero = pDiferenciadorNumero;
                        logServico.serie = pSerie;
                        logServico.numerosequencia = pNumeroSequencia;
                        logServico.cnpjcpfcodigoemissor = pCnpjCpfCodigoEmissor;
                        logServico.dtemissao = pDtEmissao;
                        logServico.chaveacesso = pChaveAcesso;
                        logServico.computador = cHostName;
                        logServico.seq_gerardocumentoautomatico = pSeq_GerarDocumentoAutomatico;
                        repositorioLogServico.Adicionar(logServico);
                        // A save failure is swallowed by the empty catch below, and the entry is
                        // lost silently.
                        repositorioLogServico.SaveAll();
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Disposed in all cases, including when the caller's context was passed
                        // in.
                        if (repositorioLogServico != null) repositorioLogServico.Dispose();
                    }
                }
            }
            catch { }

        }

        /// <summary>
        /// sql must not be null, since ToUpper is called on it. The match is a case-insensitive
        /// substring test anywhere in the text, so "update" inside a value also counts.
        /// </summary>
        public void GravaLog(string sql)
        {
            if (sql.ToUpper().IndexOf("SELECT", 0) >= 0 || sql.ToUpper().IndexOf("INSERT", 0) >= 0 || sql.ToUpper().IndexOf("DELETE", 0) >= 0 || sql.ToUpper().IndexOf("UPDATE", 0) >= 0)
            {
                // These two checks skip the log table's own insert and sequence fetch. Without
                // them, storing an SQL entry would produce further SQL entries for its own
                // statements.
                if (sql.Contains("INSERT INTO \"manutencao\".\"logservico\"(\"sequencia\""))
                {
                    return;
                }

                if (sql.Contains("SELECT fnc_sequence('public.logservico',null,null,null,null,null,null)"))
                {
                    return;
                }
                // The routine name is this object's ToString() result.
                GravarLog(enuTipoLog.SQL, ToString(), sql, null);
            }
        }

        /// <summary>
        /// Forwards with a null message, so the stored text is the exception block alone.
        /// </summary>
        public void GravarLogDocumentoAutomatico(int pTipolog, int pCodigoServico, long pSequenciaAutomatica, enuRotinaEmissaoAutomatica pRotinaEmissaoAutomatica,
            string pRotina, Exception pException, int pUsuario, int? pTipoDocumento, int? pGrupo, int? pEmpresa,
            int? pFilial, int? pUnidade, int? pDiferenciadorNumero, int? pSerie, long? pNumeroSequencia, string pCnpjCpfCodigoEmissor = null, DateTime? pDtEmissao = null)
        {
            GravarLogDocumentoAutomatico(pTipolog, pCodigoServico, pSequenciaAutomatica, pRotinaEmissaoAutomatica, pRotina, null, pException, pUsuario, pTipoDocumento, pGrupo,
                pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumeroSequencia, pCnpjCpfCodigoEmissor, pDtEmissao);
        }

        /// <summary>
        /// Forwards with no exception, so the stored text is the message unchanged.
        /// </summary>
        public void GravarLogDocumentoAutomatico(int pTipolog, int pCodigoServico, long pSequenciaAutomatica, enuRotinaEmissaoAutomatica pRotinaEmissaoAutomatica,
            string pRotina, string pMensagem, int pUsuario, int? pTipoDocumento, int? pGrupo, int? pEmpresa,
            int? pFilial, int? pUnidade, int? pDiferenciadorNumero, int? pSerie, long? pNumeroSequencia, string pCnpjCpfCodigoEmissor = null, DateTime? pDtEmissao = null)
        {
            GravarLogDocumentoAutomatico(pTipolog, pCodigoServico, pSequenciaAutomatica, pRotinaEmissaoAutomatica, pRotina, pMensagem, null, pUsuario, pTipoDocumento, pGrupo,
                pEmpresa, pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumeroSequencia, pCnpjCpfCodigoEmissor, pDtEmissao);
        }        

        /// <summary>
        /// Merges exception details into the message the same way as the main GravarLog, then calls
        /// the function with all fields. Any failure is swallowed, and the function wrapper is
        /// disposed in every case.
        /// </summary>
        public void GravarLogDocumentoAutomatico(int pTipolog, int pCodigoServico, long pSequenciaAutomatica, enuRotinaEmissaoAutomatica pRotinaEmissaoAutomatica,
            string pRotina, string pMensagem, Exception pException, int pUsuario, int? pTipoDocumento, int? pGrupo, int? pEmpresa,
            int? pFilial, int? pUnidade, int? pDiferenciadorNumero, int? pSerie, long? pNumeroSequencia, string pCnpjCpfCodigoEmissor, DateTime? pDtEmissao)
        {
            fnc_gerardocumentoautomatico_log_processarFuncao repositorioFunction = null;
            try
            {
                if (pException != null)
                {
                    string Message = pException.Message == null ? "" : pException.Message;
                    string InnerException = pException.InnerException == null ? "" : pException.InnerException.ToString();
                    string StackTrace = pException.StackTrace == null ? "" : pException.StackTrace;

                    if (string.IsNullOrEmpty(pMensagem))
                        pMensagem = "";
                    else
                        pMensagem += Environment.NewLine;
                    pMensagem += string.Format("Message: {0}," + Environment.NewLine + " InnerException: {1}," + Environment.NewLine + " StackTrace: {2}", Message, InnerException, StackTrace);
                }

                // With a caller context, the function runs on that context.
                if (ctxExterno != null)
                    repositorioFunction = new fnc_gerardocumentoautomatico_log_processarFuncao(ctxExterno);
                else
                    repositorioFunction = new fnc_gerardocumentoautomatico_log_processarFuncao();

                // The automatic-emission routine goes to the function as its integer value.
                repositorioFunction.Executar(pSequenciaAutomatica, (int)pRotinaEmissaoAutomatica, pCodigoServico, pTipolog, pRotina, pMensagem, pUsuario, pTipoDocumento, pGrupo, pEmpresa,
                    pFilial, pUnidade, pDiferenciadorNumero, pSerie, pNumeroSequencia, pCnpjCpfCodigoEmissor, pDtEmissao);
            }
            catch
            {
                
            }
            finally
            {
                if (repositorioFunction != null) repositorioFunction.Dispose();
            }
        }
    }
}
