/*
 * Registers the service that builds distribution XML and loads its configuration into public
 * properties. As in the audit service, the constructor checks the maintenance schema, adds the
 * service row under CodigoServico when a Get query finds none, fills the properties through
 * CarregarParametros and passes the first-run flag to AcaoPrimeiraExecucao. The parameters are
 * read in labelled groups: FTP for compressing and uploading XML, DIRETORIO(PASTA) and PDF for
 * copying XML and PDF files into folder trees, SAC Download for a download queue, and
 * ARMAZENAMENTO for storage synchronization. Any failure during construction is logged to the
 * Windows event log with the connection password removed, then thrown again.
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
    public class Ava_XMLDISTRIBUICAOService : Enums
    {
        /// <summary>
        /// Key under which the service row and every parameter of this service are stored. It is
        /// set in the constructor before any query uses it.
        /// </summary>
        public int CodigoServico;
        /// <summary>
        /// Optional context from the caller. When it is null, the repository is built with its
        /// parameterless constructor and ConsultaParametro receives null.
        /// </summary>
        private BancoContexto ctxExterno;

        public Ava_XMLDISTRIBUICAOService(string pEventoWindowsLog, string pEventoWindowsFonte , BancoContexto pctxExterno = null)
        {
            gerenciamentoservicoRepositorio oGerenciamentoServicoRepositorio = null;

            try
            {
                ctxExterno = pctxExterno;

                CodigoServico = 8;

                // The same ConsultaParametro instance does the schema check at the start and the
                // first-run action at the end. The parameter reads use a fresh instance inside
                // CarregarParametros.
                ConsultaParametro consultaParametro = new ConsultaParametro(ctxExterno);
                consultaParametro.VerificarSchemaManutencao();              

                //Verifica se serviço existe
                if (ctxExterno == null)
                { oGerenciamentoServicoRepositorio = new gerenciamentoservicoRepositorio(); }
                else
                { oGerenciamentoServicoRepositorio = new gerenciamentoservicoRepositorio(ctxExterno); }
                                
                //Caso o serviço não exista, o mesmo será adicionado ao banco e deve ser criado o seu schema.
                if (oGerenciamentoServicoRepositorio.Get(x => x.codigoservico == CodigoServico).FirstOrDefault() == null)
                {
                    // Reached only when no row with this code exists, so restarting the service
                    // never adds it twice.
                    oGerenciamentoServicoRepositorio.Adicionar(new gerenciamentoservico
                    {
                        codigoservico = CodigoServico,
                        descricao = "Serviço para geração do xml de distribuição.",
                        nome = "Ava-XMLDISTRIBUICAOService"
                    });
                    // Commits the new row before the parameters are read.
                    oGerenciamentoServicoRepositorio.SaveAll();
                }

                //Carrega os parametros do serviço
                this.CarregarParametros();

                // Depends on CarregarParametros having run just before, since that is the only
                // place primeiraExecucao is assigned.
                consultaParametro.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                // Null parts become empty strings. The inner exception is logged through ToString,
                // which includes its own stack trace.
                string msg = ex.Message == null ? "" : ex.Message;
                string msgInner = ex.InnerException == null ? "" : ex.InnerException.ToString();
                string msgStackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                // Needs a ConnDB connection string in configuration. Without one, this line throws
                // a NullReferenceException inside the handler and the event is not written.
                DbConnectionStringBuilder conexaoSemSenha = new DbConnectionStringBuilder { ConnectionString = ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString };
                // Key removal is case-insensitive in DbConnectionStringBuilder, so Password and
                // PWD entries are removed whatever their casing.
                conexaoSemSenha.Remove("password");
                conexaoSemSenha.Remove("pwd");
                string msgConnection = conexaoSemSenha.ConnectionString;

                EventoWindows.GravarEvento(pEventoWindowsLog, pEventoWindowsFonte, string.Format("Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2};\r\n Conexao: {3}", msg,msgInner, msgStackTrace, msgConnection), EventLogEntryType.Error);

                // The exception continues after logging, so the object is never handed back partly
                // configured.
                throw ex;
            }
        }

        /// <summary>
        /// Uses pctx when supplied, otherwise the constructor's ctxExterno. Calling it again
        /// re-reads every property, which is how a change in the database reaches a running
        /// instance.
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
            // This is read and passed to SetAtualizarInformacoesServico before the other reads, so
            // its effect, if any, covers all of them.
            consultaParametro.SetAtualizarInformacoesServico(CodigoServico, AtualizarInformacoesServico);       

            logDebug = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");
            logError = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logError", "Habilita a gravação de erros no log.", "true");
            logWarning = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");
            logSQL = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");
            primeiraExecucao = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);
            // Each RetornaValor result is unboxed by a direct cast. The stored value must come
            // back as an int for Integer, a bool for Boolean and a string for Varchar, or an
            // InvalidCastException is thrown. Here the default interval is "5" minutes.
            TempoPadraoProcessamento = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer , "TempoPadraoProcessamento", "Intervalo (em minutos) entre cada turno de processamento do serviço.", "5");
            TempoPadraoParametrosRecarregar = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer , "TempoPadraoParametrosRecarregar", "Intervalo (em minutos) para recarregar os parametros do serviço.", "5");
            // The description names the queue table manutencao.filaxmldistribuicao. With the
            // default false, processed items are kept there.
            ExcluirItemFilaAposProcessado = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "ExcluirItemFilaAposProcessado", "Excluir item da tabela manutencao.filaxmldistribuicao após o processamento.", "false");
            DrateVioCaminhoSistema = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "DrateVioCaminhoSistema", "Local onde está instalado o sistema Dratevio.", "");
            // The default points at a web service on localhost, so a real host has to be
            // configured for other machines.
            AvaWebRPT_Url = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "AvaWebRPT_Url", "Url do WS AvaWebRPT.", "http://localhost/dratevio/ediws/WebRPT.asmx");
           
            // Unlike the other intervals, this one is in seconds according to its description. The
            // default "5" is a five-second wait before compression.
            TempoCompactacaoArquivo = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoCompactacaoArquivo", "Intervalo (em segundos) de espera para compactação do arquivo.", "5", true, "FTP");            
            // From here on, the calls pass true and a group label after the default text. Every
            // FTP parameter uses the label "FTP".
            FTP_Enviar = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "FTP_Enviar", "Enviar conjunto de xml para o ftp.", "false", true, "FTP");            
            FTP_Endereco = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "FTP_Endereco", "Endereço do FTP.", "", true, "FTP");            
            FTP_Usuario = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "FTP_Usuario", "Usuário para logar no FTP.", "", true, "FTP");            
            FTP_Senha = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "FTP_Senha", "Senha para logar no FTP.", "", true, "FTP");            
            // The number of XML files placed in each compressed file sent to FTP, default 30.
            FTP_XMLPORARQUIVOCOMPACTADO = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer , "FTP_XMLPORARQUIVOCOMPACTADO", "Quantidade de xml por arquivo enviado para o FTP.", "30", true, "FTP");
            // With the default false, the compressed file does not stay in the temporary folder
            // after upload.
            FTP_ManterZIPPastaTemporaria = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "FTP_ManterZIPPastaTemporaria", "Manter arquivo compactado na pasta temporária após envio ao FTP.", "false", true, "FTP");

            // Turns on saving XML copies to disk, default false. The folder options below only
            // describe how those copies are arranged.
            XMLDistribuicao_Salvar = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "XMLDistribuicao_Salvar", "Habilita gravação do xml de distribuição em pasta.", "false", true, "DIRETORIO(PASTA)");            
            // Default root folder is C:\XMLDISTRIBUICAO. Subfolders by document, client or issuer
            // hang under it according to the flags that follow.
            XMLDistribuicao_Caminho = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "XMLDistribuicao_Caminho", "Local para gravação do xml de distribuição.", @"C:\XMLDISTRIBUICAO", true, "DIRETORIO(PASTA)");            
            XMLDistribuicao_PastaPorDocumento = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "XMLDistribuicao_PastaPorDocumento", "Organizar xml em pastas por documento", "true", true, "DIRETORIO(PASTA)");            
            XMLDistribuicao_PastaPorCliente = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "XMLDistribuicao_PastaPorCliente", "Organizar xml em pastas por cliente.", "true", true, "DIRETORIO(PASTA)");
            // Chooses which party decides the client folder for CTe documents: 1 sender, 2
            // recipient, 3 freight payer, default 1. The cast only requires an int, so the value
            // is not checked against this range here.
            XMLDistribuicao_PastaPorCliente_CTe = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "XMLDistribuicao_PastaPorCliente_CTe", "Organizar CTe por: 1 - Remetente; 2 - Destinatário; 3 - Pagador Frete.", "1", true, "DIRETORIO(PASTA)");
            XMLDistribuicao_PastaPorEmitente = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "XMLDistribuicao_PastaPorEmitente", "Organizar xml em pastas por emitente", "false", true, "DIRETORIO(PASTA)");

            // The PDF group mirrors the XML folder options, with its own root folder, C:\COPIAPDF,
            // and its own flags.
            PDF_Salvar = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "PDF_Salvar", "Habilita gravação do PDF do documento em pasta.", "false", true, "PDF");            
            PDF_Caminho = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar , "PDF_Caminho", "Local para gravação do PDF.", @"C:\COPIAPDF", true, "PDF");            
            PDF_PastaPorDocumento = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "PDF_PastaPorDocumento", "Organizar PDF em pastas por documento", "true", true, "PDF");
            PDF_PastaPorCliente = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "PDF_PastaPorCliente", "Organizar PDF em pastas por cliente.", "true", true, "PDF");
            // Same 1–3 choice as XMLDistribuicao_PastaPorCliente_CTe, applied to PDF copies,
            // default 1.
            PDF_PastaPorCliente_CTe = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "PDF_PastaPorCliente_CTe", "Organizar CTe por: 1 - Remetente; 2 - Destinatário; 3 - Pagador Frete.", "1", true, "PDF");
            PDF_PastaPorEmitente = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "PDF_PastaPorEmitente", "Organizar PDF em pastas por emitente", "false", true, "PDF");

            // Download queue settings share the "SAC Download" label. Processing is on by default
            // and runs every 1 minute.
            processarSACFilaDownload = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean , "processarSACFilaDownload", "Habilita processamento fila de download do SAC.", "true", true, "SAC Download");
            TempoPadraoSACFilaDownload = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer , "TempoPadraoSACFilaDownload", "Intervalo (em minutos) entre cada turno de processamento.", "1", true, "SAC Download");
            // Caps the number of threads generating PDFs at once, default 5.
            QuantidadeLimiteThreadPDF = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer , "QuantidadeLimiteThreadPDF", "Quantidade de threads simultanias para geração de PDF.", "5", true, "SAC Download");

            // The storage synchronization reads add a trailing 0 argument after the
            // "ARMAZENAMENTO" label. Synchronization is on by default, with a 5-minute interval.
            processarSincronizacaoArmazenamento = (bool)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarSincronizacaoArmazenamento", "Habilita processamento da sincronização de armazenamento de arquivos.", "true", true, "ARMAZENAMENTO", 0);
            TempoPadraoSincronizacaoArmazenamento = (int)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TempoPadraoSincronizacaoArmazenamento", "Intervalo (em minutos) entre cada turno de processamento.", "5", true, "ARMAZENAMENTO", 0);
            // Base address of the web services, default a localhost root. Here 0 is the only
            // argument after the default text.
            EDIWS_RaizUrl = (string)consultaParametro.RetornaValor(CodigoServico, enuFormatoCampo.Varchar, "EDIWS_RaizUrl", "Endereço onde está instalado o EDIWS.", "http://localhost/", 0);
        }

        public bool logDebug { get; set; }
        public bool logError { get; set; }
        public bool logWarning { get; set; }
        public bool logSQL { get; set; }
        public bool primeiraExecucao { get; set; }
        public int TempoPadraoProcessamento { get; set; }
        public int TempoCompactacaoArquivo { get; set; }
        public bool ExcluirItemFilaAposProcessado { get; set; }
        public string DrateVioCaminhoSistema { get; set; }
        public string AvaWebRPT_Url { get; set; }
        public bool FTP_Enviar { get; set; }
        public string FTP_Endereco { get; set; }
        public string FTP_Usuario { get; set; }
        public string FTP_Senha { get; set; }
        public bool FTP_ManterZIPPastaTemporaria { get; set; }
        public int FTP_XMLPORARQUIVOCOMPACTADO { get; set; }
        public bool XMLDistribuicao_Salvar { get; set; }
        public bool XMLDistribuicao_PastaPorDocumento { get; set; }
        public bool XMLDistribuicao_PastaPorCliente { get; set; }
        public int XMLDistribuicao_PastaPorCliente_CTe { get; set; }
        public string XMLDistribuicao_Caminho { get; set; }
        public bool XMLDistribuicao_PastaPorEmitente { get; set; }
        public bool PDF_Salvar { get; set; }
        public string PDF_Caminho { get; set; }
        public bool PDF_PastaPorDocumento { get; set; }
        public bool PDF_PastaPorCliente { get; set; }
        public int PDF_PastaPorCliente_CTe { get; set; }
        public bool PDF_PastaPorEmitente { get; set; }
        public int TempoPadraoParametrosRecarregar { get; set; }
        public bool AtualizarInformacoesServico { get; set; }
        public bool processarSACFilaDownload { get; set; }
        public int TempoPadraoSACFilaDownload { get; set; }
        public int QuantidadeLimiteThreadPDF { get; set; }
        public bool processarSincronizacaoArmazenamento { get; set; }
        public int TempoPadraoSincronizacaoArmazenamento { get; set; }
        public string EDIWS_RaizUrl { get; set; }
    }
}
