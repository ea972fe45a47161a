/*
 * Registers service code 20 in the service-management table and loads its runtime settings from
 * stored parameters into public properties. The constructor runs the maintenance-schema check
 * first, adds the service row only if none with that code exists, then calls CarregarParametros,
 * and finally hands the loaded primeiraExecucao flag to AcaoPrimeiraExecucao. An optional
 * BancoContexto given to the constructor is kept in ctxExterno and reused by both the repository
 * and the parameter lookups. Any failure during construction is written to the Windows event log,
 * with the connection string's password masked, and then rethrown.
 */
using System;
using System.Configuration;
using System.IO;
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
    public class AvaProc : Enums
    {
        /// <summary>
        /// Set to 20 at the start of the constructor because the registration lookup and every
        /// RetornaValor call below key on it.
        /// </summary>
        public int CodigoServico;

        /// <summary>
        /// Optional context shared by the repository and ConsultaParametro. When it is null, the
        /// repository is built with its parameterless constructor and ConsultaParametro receives
        /// null.
        /// </summary>
        private BancoContexto ctxExterno;

        public AvaProc(string pEventoWindowsLog, string pEventoWindowsFonte, BancoContexto pctxExterno = null)
        {
            gerenciamentoservicoRepositorio repGerenciamentoServico = null;

            try
            {
                ctxExterno = pctxExterno;

                CodigoServico = 20;

                // Created before registration, so the schema check runs ahead of the service-row
                // insert and the parameter reads that follow.
                ConsultaParametro cp = new ConsultaParametro(ctxExterno);

                cp.VerificarSchemaManutencao();

                // Picks the repository constructor by whether a context was passed in, so the
                // registration shares the caller's context when one exists.
                if (ctxExterno == null)
                {
                    repGerenciamentoServico = new gerenciamentoservicoRepositorio();
                }
                else
                {
                    repGerenciamentoServico = new gerenciamentoservicoRepositorio(ctxExterno);
                }

                // Adds the row only when Find returns null for code 20, so restarting the service
                // does not insert a duplicate. SaveAll is reached only in that branch.
                if (repGerenciamentoServico.Find(CodigoServico) == null)
                {
                    repGerenciamentoServico.Adicionar(new gerenciamentoservico
                    {
                        codigoservico = CodigoServico,
                        descricao = "Serviço para gerar fila de e-mail.",
                        nome = "AvaProc"
                    });

                    repGerenciamentoServico.SaveAll();
                }

                // Passing null makes CarregarParametros fall back to ctxExterno. It must run
                // before the next call, because primeiraExecucao stays false until it is loaded.
                CarregarParametros(null);

                // Receives the flag read from the stored parameter, whose default text is "true",
                // not the property's initial false.
                cp.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception _e)
            {
                // Each part becomes an empty string when null, so a missing part shows as blank
                // text in the logged message.
                string erro = _e.Message == null ? "" : _e.Message;
                string erroInterno = _e.InnerException == null ? "" : _e.InnerException.ToString();
                string pilha = _e.StackTrace == null ? "" : _e.StackTrace;
                // Case-insensitive replacement masks any password or pwd value up to the next
                // semicolon. For example, "Server=s;Password=abc;Database=d" becomes
                // "Server=s;Password=***;Database=d". A null ConnectionString is treated as an
                // empty string.
                string strconn = Regex.Replace(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString ?? "", @"(?i)(password|pwd)\s*=[^;]*", "$1=***");

                // Writes a single Error entry to the log and source given to the constructor, with
                // the message, inner exception, stack trace and masked connection on separate
                // lines.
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
        /// Reads each setting through ConsultaParametro for this service code, passing the
        /// parameter name, description and default text, then casts the returned object to the
        /// property's type. The cast throws if the stored value's type does not match. A non-null
        /// pctx takes precedence over ctxExterno. Because the method is public it can be called
        /// again to refresh the values, and each call overwrites the properties it reads.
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

            // Read first and passed to SetAtualizarInformacoesServico before the other reads, so
            // that setting is already in place when the remaining parameters are requested.
            AtualizarInformacoesServico = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "AtualizarInformacoesServico", "Atualiza as descrições e agrupadores dos parâmetros do serviço.", "true", false, 0);
            cp.SetAtualizarInformacoesServico(CodigoServico, AtualizarInformacoesServico);

            logDebug = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false", 0);
            logError = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logError", "Habilita a gravação de erros no log.", "true", 0);
            logWarning = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true", 0);
            logSQL = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "logSQL", "Habilita a gravação de comandos SQL no Log.", "false", 0);
            primeiraExecucao = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false, 0);
            // Default "1"; the stored description gives the unit as minutes between processing
            // turns.
            TempoPadraoProcessamento = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "1", 0);
            // Default "30". Per its description, a value of 30 covers records from 30 days back up
            // to today.
            DiaAnteriorGerarFila = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "DiaAnteriorGerarFila", "Por padrão este campo será definido com o valor 30, ou seja serão buscados os registros dos ultimos 30 dias anteriores até o dia atual.", "30", 0);
            // Default "0", which the description defines as all available documents rather than
            // none.
            QuantidadeRegistroConsultaDocumento = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "QuantidadeRegistroConsultaDocumento", "Quantidade de registros que serão retornados em cada consulta por documentos (0 - Todos documentos disponíveis).", "0", 0);
            ArmazenarPDFCTe = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "ArmazenarPDFCTe", "Habilita o armazenamento em schema diferenciado do PDF do CTe.", "false", 0);
            ArmazenarPDFNFS = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "ArmazenarPDFNFS", "Habilita o armazenamento em schema diferenciado do PDF do NFS.", "false", 0);
            ArmazenarPDFNFe = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "ArmazenarPDFNFe", "Habilita o armazenamento em schema diferenciado do PDF do NFe.", "false", 0);
            ArmazenarPDFCRT = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "ArmazenarPDFCRT", "Habilita o armazenamento em schema diferenciado do PDF do CRT.", "false", 0);
            // Empty description and empty default text, so the property can end up as an empty
            // string when nothing is stored.
            EmailRetorno = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "EmailRetorno", "", "", 0);
            // Only read here; the template paths below are loaded whatever its value.
            DrateVioArquivoEspecificarCaminho = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "DrateVioArquivoEspecificarCaminho", "Quando possuir o valor false utilizada modelos instalados no caminho de instalação do serviço AvaProc, caso igual a true utiliza parâmetros com a especificação do caminho individualmente.", "false", 0);

            // Path.Combine keeps the trailing backslash of "mail\", so file names can be appended
            // by plain concatenation. For example, a base directory of C:\svc\ gives
            // C:\svc\mail\ct-e.html.
            string caminhoModelos = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"mail\");
            // Each template parameter defaults to a file in that folder, so an unset parameter
            // points at the copy under the service's base directory.
            DrateVioArquivoModeloCTe = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloCTe", "", caminhoModelos + @"ct-e.html", 0);
            DrateVioArquivoModeloNFe = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloNFe", "", caminhoModelos + @"nf-e.html", 0);
            DrateVioArquivoModeloNFSe = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloNFSe", "", caminhoModelos + @"nfs-e.html", 0);
            DrateVioArquivoModeloMDFe = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloMDFe", "", caminhoModelos + @"mdf-e.html", 0);
            DrateVioArquivoModeloCancelamentoCTe = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloCancelamentoCTe", "", caminhoModelos + @"canc_ct-e.html", 0);
            DrateVioArquivoModeloCancelamentoNFe = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloCancelamentoNFe", "", caminhoModelos + @"canc_nf-e.html", 0);
            DrateVioArquivoModeloCancelamentoNFSe = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloCancelamentoNFSe", "", caminhoModelos + @"canc_nfs-e.html", 0);
            DrateVioArquivoModeloCancelamentoMDFe = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloCancelamentoMDFe", "", caminhoModelos + @"canc_mdf-e.html", 0);
            DrateVioArquivoModeloEventoNFe = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloEventoNFe", "", caminhoModelos + @"evento_nf-e.html", 0);
            DrateVioArquivoModeloEventoCTe = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloEventoCTe", "", caminhoModelos + @"evento_ct-e.html", 0);
            DrateVioArquivoModeloFatura = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioArquivoModeloFatura", "", caminhoModelos + @"fatura.html", 0);

            DrateVioCaminhoSistema = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "DrateVioCaminhoSistema", "Local onde está instalado o sistema Dratevio.", "", 0);
            AvaWebRPT_Url = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "AvaWebRPT_Url", "Url do WS AvaWebRPT.", "http://localhost/dratevio/ediws/WebRPT.asmx", 0);
            // Per its description, true sends the report path to the web service and false sends
            // the file as a byte array.
            AvaWebRPT_UtilizarCaminhoRPT = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "AvaWebRPT_UtilizarCaminhoRPT", "Opção referente a geração do pdf, caso verdadeira envia o caminho do rpt para o WS, senão envia o arquivo como array de bytes.", "true", 0);
            EDIWS_RaizUrl = (string)cp.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "EDIWS_RaizUrl", "Endereço onde está instalado o EDIWS.", @"http://localhost/", 0);

            exportaViaAvaExportacao = (bool)cp.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "exportaViaAvaExportacao", "Exportar utilizando o avaexportação ou o avamail.", "FALSE", 0);

            // Read last; its description gives it as the minutes between parameter reloads,
            // default "5".
            TempoPadraoParametrosRecarregar = (int)cp.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoParametrosRecarregar", "Intervalo (em minutos) para recarregar os parametros do serviço.", "5", 0);
        }

        public bool logDebug { get; set; }

        public bool logError { get; set; }

        public bool logWarning { get; set; }

        public bool logSQL { get; set; }

        /// <summary>
        /// Set by CarregarParametros and read by the constructor when it calls
        /// AcaoPrimeiraExecucao.
        /// </summary>
        public bool primeiraExecucao { get; set; }

        public int TempoPadraoProcessamento { get; set; }

        public int DiaAnteriorGerarFila { get; set; }

        public int QuantidadeRegistroConsultaDocumento { get; set; }

        public bool ArmazenarPDFCTe { get; set; }

        public bool ArmazenarPDFNFS { get; set; }

        public bool ArmazenarPDFNFe { get; set; }

        public bool ArmazenarPDFCRT { get; set; }

        public string EmailRetorno { get; set; }

        public bool DrateVioArquivoEspecificarCaminho { get; set; }

        public string DrateVioArquivoModeloCTe { get; set; }

        public string DrateVioArquivoModeloNFe { get; set; }

        public string DrateVioArquivoModeloNFSe { get; set; }

        public string DrateVioArquivoModeloMDFe { get; set; }

        public string DrateVioArquivoModeloCancelamentoCTe { get; set; }

        public string DrateVioArquivoModeloCancelamentoNFe { get; set; }

        public string DrateVioArquivoModeloCancelamentoNFSe { get; set; }

        public string DrateVioArquivoModeloCancelamentoMDFe { get; set; }

        public string DrateVioArquivoModeloEventoNFe { get; set; }

        public string DrateVioArquivoModeloEventoCTe { get; set; }

        public string DrateVioArquivoModeloFatura { get; set; }

        public string DrateVioCaminhoSistema { get; set; }

        public string AvaWebRPT_Url { get; set; }

        public bool AvaWebRPT_UtilizarCaminhoRPT { get; set; }

        public string EDIWS_RaizUrl { get; set; }

        public bool exportaViaAvaExportacao { get; set; }

        public int TempoPadraoParametrosRecarregar { get; set; }

        public bool AtualizarInformacoesServico { get; set; }

    }
}
