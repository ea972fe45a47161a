/*
 * Loads the settings of one document-processing service, identified by code 14, from a parameter
 * store into public properties of a single object. The constructor first runs the schema check and
 * registers the service row if it is missing. It then fills the properties through
 * CarregarParametros and hands the freshly loaded primeiraExecucao flag to AcaoPrimeiraExecucao.
 * CarregarParametros is public, so it can be called again, optionally on another context, to
 * overwrite every value it reads. A failure during construction is sent to
 * EventoWindows.GravarEvento as an Error entry under the caller's log and source, and then the
 * exception propagates.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Util;

namespace Repositorio.Services.Maintenance
{
    /// <summary>
    /// Holds one service's configuration as mutable public properties. The constructor populates
    /// them, and later calls to CarregarParametros refresh them in place.
    /// </summary>
    public class Ava_E : Enums
    {
        /// <summary>
        /// Key of this service both in the gerenciamentoservico table and in every parameter lookup
        /// below, so it must be set before CarregarParametros runs. It is a public field: changing
        /// it after construction makes later reloads read the parameters stored under the new code.
        /// </summary>
        public int CodigoServico;
        /// <summary>
        /// Context given to the constructor, possibly null. It is kept so that CarregarParametros
        /// called without an argument reuses it, and it is passed to ConsultaParametro unchanged
        /// even when null.
        /// </summary>
        private BancoContexto ctxExterno;

        /// <summary>
        /// pEventoWindowsLog and pEventoWindowsFonte are used only to report a failure. pctxExterno
        /// is optional, and when it is omitted every repository here is built without a shared
        /// context.
        /// </summary>
        public Ava_E(string pEventoWindowsLog, string pEventoWindowsFonte, BancoContexto pctxExterno = null)
        {
            try
            {
                // Stored first because the ConsultaParametro below, the repository choice and
                // CarregarParametros all read it.
                ctxExterno = pctxExterno;
                // Must be assigned before Find and CarregarParametros, which both look the service
                // up by this code.
                CodigoServico = 14;
                var _parametroRepositorio = new ConsultaParametro(ctxExterno);
                // Runs before any service row or parameter is read or written, so everything after
                // it works against a checked schema.
                _parametroRepositorio.VerificarSchemaManutencao();
                gerenciamentoservicoRepositorio _gerenciamentoservicoRepositorio;
                // A bare null would match both the Action<string> and the BancoContexto
                // constructor overloads. The (Action<string>)null cast selects the first one when
                // there is no context; otherwise the repository is built on ctxExterno.
                if (ctxExterno == null)
                    _gerenciamentoservicoRepositorio = new gerenciamentoservicoRepositorio((Action<string>)null);
                else
                    _gerenciamentoservicoRepositorio = new gerenciamentoservicoRepositorio(ctxExterno);
                // Adds the service row only when no row with code 14 exists, so repeated
                // constructions do not insert duplicates. SaveAll persists it immediately, before
                // any parameter is loaded.
                if (_gerenciamentoservicoRepositorio.Find(CodigoServico) == null)
                {
                    _gerenciamentoservicoRepositorio.Adicionar(
                        new gerenciamentoservico
                        {
                            codigoservico = CodigoServico,
                            descricao = "Serviço processamento de documentos eletrônicos.",
                            nome = "Ava-E"
                        });
                    _gerenciamentoservicoRepositorio.SaveAll();
                }
                // Must precede the next call, because primeiraExecucao is only filled here; before
                // this call it holds the bool default, false.
                CarregarParametros();
                // Receives the value just read from the store, e.g. true on a store whose
                // primeiraExecucao entry is "true".
                _parametroRepositorio.AcaoPrimeiraExecucao(CodigoServico, primeiraExecucao);
            }
            catch (Exception ex)
            {
                // Null parts become empty strings, so the formatted text always has all three
                // sections. The inner exception uses ToString, which includes its type, message
                // and stack trace, not just its message.
                var strMessage = ex.Message == null ? "" : ex.Message;
                var strInnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                var strStackTrace = ex.StackTrace == null ? "" : ex.StackTrace;

                // The entry has three labelled sections (Message, InnerException, StackTrace)
                // separated by CRLF and is written with type Error.
                EventoWindows.GravarEvento(
                    pEventoWindowsLog,
                    pEventoWindowsFonte,
                    string.Format(
                        "Message: {0};\r\n InnerException: {1};\r\n StackTrace: {2}",
                        strMessage,
                        strInnerException,
                        strStackTrace),
                    EventLogEntryType.Error);

                // Rethrown after logging, so a failed construction never hands a half-loaded
                // instance to the caller.
                throw ex;
            }
        }

        /// <summary>
        /// Reads each setting through a fresh ConsultaParametro and assigns it to the matching
        /// property, overwriting earlier values. When pctx is given, it is used only for this call
        /// and ctxExterno stays unchanged. Each call passes the service code, a field format, the
        /// parameter key, a description and a string literal such as "true" or "60". Some calls add
        /// a bool, a trailing label, or both. Reads run in sequence, so an exception partway leaves
        /// earlier properties updated and later ones unchanged.
        /// </summary>
        public void CarregarParametros(BancoContexto pctx = null)
        {
            ConsultaParametro _parametroRepositorio;
            if (pctx != null)
            {
                _parametroRepositorio = new ConsultaParametro(pctx);
            }
            else
            {
                _parametroRepositorio = new ConsultaParametro(ctxExterno);
            }
            // Read first, then passed together with four parameter names to
            // SetAtualizarInformacoesServico before any other setting is read. None of those four
            // names is read later in this method. The (bool) cast requires RetornaValor to yield a
            // boolean here; any other value makes the cast fail.
            AtualizarInformacoesServico = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "AtualizarInformacoesServico", "Atualiza as descrições e agrupadores dos parâmetros do serviço.", "true", false);
            _parametroRepositorio.SetAtualizarInformacoesServico(CodigoServico, AtualizarInformacoesServico, new List<string> { "LimiteThreadAtiva", "TempoPadraoEnvioDocumentoEletronico", "GerenciamentoRiscoTentativaEnvio", "BaixaXMLDownloadNFeDistribuicaoDFe" });

            // The four log switches below are plain boolean reads with no label, each cast the
            // same way as the flag above.
            logDebug = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "logDebug", "Habilita a gravação de mensagens de depuração no log.", "false");

            logError = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "logError", "Habilita a gravação de erros no log.", "true");

            logWarning = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "logWarning", "Habilita a gravação de mensagens de advertência no log.", "true");

            logSQL = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "logSQL", "Habilita a gravação de comandos SQL no Log.", "false");

            // Read with the same trailing false argument as AtualizarInformacoesServico. The
            // constructor depends on this value being set before it calls AcaoPrimeiraExecucao.
            primeiraExecucao = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
               "primeiraExecucao", "Parametro utilizado para executar determinada ação na primeira execução do serviço.", "true", false);

            // Its unit depends on TipoIntervaloProcessamento: per the descriptions, the value "1"
            // means one minute when the type is 1 and one second when it is 2.
            TempoPadraoProcessamento = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
                           "TempoPadraoProcessamento",
                           "Intervalo (em minutos/segundos) entre cada turno de processamento do serviço.", "1");

            // According to its description, only 1 (minutes) and 2 (seconds) are meaningful
            // values; nothing in this method checks the range.
            TipoIntervaloProcessamento = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
                           "TipoIntervaloProcessamento",
                           "Tipo de intervalo entre cada turno de processamento do serviço, 1 - Minutos ou 2 - Segundos.", "1");

            // Shares the label "CTe Aguardando Processamento" with
            // processarCTeAguardandoProcessamento, pairing this interval with that switch.
            TempoPadraoProcessamentoCTeAguardandoProcessamento = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoProcessamentoCTeAguardandoProcessamento",
               "Intervalo (em minutos) entre cada turno de processamento do serviço.", "60", "CTe Aguardando Processamento");

            // Its unit is milliseconds, unlike its neighbours: the literal 20000 is 20 seconds. It
            // shares the "DownloadXML" label with TempoPadraoDownloadXML, which is in minutes, and
            // with DownloadXMLChaveAcesso, so values in one group use different units.
            TempoPadraoNFeDownloadXML = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoNFeDownloadXML",
               "Intervalo (em milissegundo) entre a autorização do evento de manifestação destinatário e a tentativa de baixar o xml através da sefaz.", "20000", "DownloadXML");

            // From here on, each module interval uses the same label as its processar switch, e.g.
            // "REINF" for TempoPadraoREINF and processarREINF, and "GNRE" for TempoPadraoGNRE,
            // processarGNRE and qtdTentativasGNRE.
            TempoPadraoSemParar = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoSemParar",
               "Intervalo (em minutos) entre cada turno de processamento.", "30", true, "Sem Parar");

            TempoPadraoREINF = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoREINF",
               "Intervalo (em minutos) entre cada turno de processamento.", "5", true, "REINF");

            TempoPadraoGNRE = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
              "TempoPadraoGNRE",
              "Intervalo (em minutos) entre cada turno de processamento.", "1", true, "GNRE");

            TempoPadraoNFe = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoNFe",
               "Intervalo (em minutos) entre cada turno de processamento.", "1", true, "Nota Fiscal de Saida");

            TempoPadraoNFe_EventoMDE = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoNFe_EventoMDE",
               "Intervalo (em minutos) entre cada turno de processamento.", "1", true, "Evento MD-e/MDF-e/CT-e Desacordo e Comprovate");

            TempoPadraoMDFEEncerramento = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoMDFEEncerramento",
               "Intervalo (em minutos) entre cada turno de processamento.", "1", true, "MDF-e Encerramento");

            TempoPadraoPEFEncerramento = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoPEFEncerramento",
               "Intervalo (em minutos) entre cada turno de processamento.", "1", true, "PEF Encerramento");

            TempoPadraoDownloadXML = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoDownloadXML",
               "Intervalo (em minutos) entre cada turno de processamento.", "1", true, "DownloadXML");

            TempoPadraoFilaCancelamento = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoFilaCancelamento",
               "Intervalo (em minutos) entre cada turno de processamento.", "1", true, "Cancelamento");

            TempoPadraoAverbacao = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoAverbacao",
               "Intervalo (em minutos) entre cada turno de processamento.", "1", true, "Averbacao");

            TempoPadraoDadosAuxiliares = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoDadosAuxiliares",
               "Intervalo (em minutos) entre cada turno de processamento.", "1", true, "DadosAuxiliares");

            // The only text setting; the (string) cast expects RetornaValor to yield a string for
            // the Varchar format.
            EDIWS_RaizUrl = (string)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Varchar,
                "EDIWS_RaizUrl", "Endereço onde está instalado o EDIWS.", "http://localhost/");

            // Feature switches. The calls without a trailing label (CTe, NFSe, PEF, MDFe,
            // GerenciamentoRisco, ValePedagio) use the shorter overload.
            processarCTe = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarCTe", "Habilita o processamento do CTe.", "false");

            processarNFSe = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarNFSe", "Habilita o processamento da NFSe.", "false");

            processarNFe = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarNFe", "Habilita o processamento do NFe.", "false", "Nota Fiscal de Saida");

            processarNFe_EventoMDE = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarNFe_EventoMDE", "Habilita o processamento dos eventos de MD-e/MDF-e/CT-e desacordo prestação de serviço/comprovante de entrega que foram incluídos automaticamente.", "false", "Evento MD-e/MDF-e/CT-e Desacordo e Comprovate");

            processarPEF = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarPEF", "Habilita o processamento do PEF.", "false");

            processarMDFe = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarMDFe", "Habilita o processamento do MDFe.", "false");

            processarGerenciamentoRisco = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarGerenciamentoRisco", "Habilita o processamento do Gerenciamento de Risco.", "false");

            processarValePedagio = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarValePedagio", "Habilita o processamento do Vale Pedágio.", "false");

            // Per its description, this switch limits processing to documents whose inclusion type
            // appears in the TipoInclusao lists loaded below.
            processarSomenteTipoInclusaoEspecifica = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarSomenteTipoInclusaoEspecifica",
                           "Processa somente documentos incluidos com o tipoinclusao parametrizado.", "true");

            // Per their descriptions, this and the PEF switch below ignore the tipoinclusao
            // filter, so the lists below do not narrow them.
            processarEncerramentoAutomaticoMDFE = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarEncerramentoAutomaticoMDFE",
                           "Habilita o encerramento automatico de MDFe, está funcionalidade não leva em conta o campo tipoinclusao.", "false", "MDF-e Encerramento");

            processarEncerramentoAutomaticoPEF = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarEncerramentoAutomaticoPEF",
                           "Habilita o encerramento automatico de PEF, está funcionalidade não leva em conta o campo tipoinclusao.", "false", "PEF Encerramento");

            processarCTeAguardandoProcessamento = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarCTeAguardandoProcessamento",
                           "Habilita o processamento automatico de CT-e aguardando processamento, será levado em conta o parâmetro 'empresa_configuracao.prazocteaguardandoprocessarchaveacesso' para filtrar os documentos.", "false", "CTe Aguardando Processamento");

            // Written on one line, but it follows the same pattern as the other switches, with the
            // extra bool and the label "Sem Parar" shared with TempoPadraoSemParar.
            processarSemParar = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean, "processarSemParar", "Habilita o processamento automatico de importações de crédito TAG.", "false", true, "Sem Parar");

            // RetornaValorLista yields a sequence. Each element goes through Convert.ToInt32 into
            // a new List<int>; for example, entries "7" and "9" become [7, 9]. A non-numeric text
            // entry throws FormatException, and a null entry becomes 0.
            TipoInclusaoCTe = _parametroRepositorio.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoCTe",
                           "Lista de códigos do tipo de inclusão do cte que será processado.", "9", "TipoInclusao").Select(x => System.Convert.ToInt32(x)).ToList();

            TipoInclusaoNFSe = _parametroRepositorio.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoNFSe",
                           "Lista de códigos do tipo de inclusão da nfse que será processado.", "7", "TipoInclusao").Select(x => System.Convert.ToInt32(x)).ToList();

            // Unlike the CTe, NFSe, PEF, MDFe and GR lists, which use the label "TipoInclusao",
            // the NFe and event lists use their module labels.
            TipoInclusaoNFe = _parametroRepositorio.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoNFe",
                           "Lista de códigos do tipo de inclusão da nfe que será processado.", "8", "Nota Fiscal de Saida").Select(x => System.Convert.ToInt32(x)).ToList();

            TipoInclusaoNFe_EventoMDE = _parametroRepositorio.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoNFe_EventoMDE",
                           "Lista de códigos do tipo de inclusão do evento da MDE/CT-e/MDF-e que será processado.", "2", "Evento MD-e/MDF-e/CT-e Desacordo e Comprovate").Select(x => System.Convert.ToInt32(x)).ToList();

            TipoInclusaoPEF = _parametroRepositorio.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoPEF",
                            "Lista de códigos do tipo de inclusão do pef que será processado.", "2", "TipoInclusao").Select(x => System.Convert.ToInt32(x)).ToList();

            TipoInclusaoMDFe = _parametroRepositorio.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoMDFe",
                            "Lista de códigos do tipo de inclusão do mdfe que será processado.", "2", "TipoInclusao").Select(x => System.Convert.ToInt32(x)).ToList();

            TipoInclusaoGR = _parametroRepositorio.RetornaValorLista(CodigoServico, enuFormatoCampo.Integer, "TipoInclusaoGR",
                            "Lista de códigos do tipo de inclusão do gerenciamento de risco que será processado.", "3", "TipoInclusao").Select(x => System.Convert.ToInt32(x)).ToList();

            // Per its description, 1 means records from one day back up to the current day; larger
            // values widen that window by whole days.
            DiaAnteriorProcessarDocumento = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
                "DiaAnteriorProcessarDocumento",
                "Por padrão este campo será definido com o valor 1, ou seja serão buscados os registros de 1 dia atrás até o dia atual.", "1");


            // Enables downloads of the XMLs listed in the table named in the description, under
            // the same "DownloadXML" label as the two download intervals.
            DownloadXMLChaveAcesso = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                            "DownloadXMLChaveAcesso",
                            "Habilita o download dos xmls informados na tabela 'manutenção.xmldownload'.", "false", true, "DownloadXML");

            processarFilaCancelamento = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarFilaCancelamento",
                           "Habilita o processamento da fila de cancelamento dos documentos.", "false", "Cancelamento");

            // The five averbação switches share the label "Averbacao" with TempoPadraoAverbacao,
            // so a single interval serves all of them.
            processarAverbacaoCTe = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarAverbacaoCTe",
                           "Habilita o processamento das averbações pendentes de conhecimento.", "false", "Averbacao");

            processarAverbacaoNFS = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarAverbacaoNFS",
                           "Habilita o processamento das averbações pendentes de nota fiscal de serviço.", "false", "Averbacao");

            processarAverbacaoMDFe = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarAverbacaoMDFe",
                           "Habilita o processamento das averbações pendentes de manifesto eletrônico.", "false", "Averbacao");

            processarAverbacaoColeta = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarAverbacaoColeta",
                           "Habilita o processamento das averbações pendentes de coleta.", "false", "Averbacao");

            processarAverbacaoRecibo = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarAverbacaoRecibo",
                           "Habilita o processamento das averbações pendentes de recibo.", "false", "Averbacao");

            processarGNRE = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarGNRE",
                           "Habilita o processamento de GNRE.", "false", "GNRE");

            // Stored under the key "TentativasGNRE", not under the property name, so a search of
            // the store must use that key.
            qtdTentativasGNRE = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer, "TentativasGNRE",
                           "Quantidade de tentativas para transmitir a GNRE.", "3", "GNRE");

            processarREINF = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                           "processarREINF",
                           "Habilita o processamento de REINF.", "false", true, "REINF");


            // Batch size for CT-e submissions, read with no label. Nothing in this method checks
            // for zero or negative values.
            QtdCTePorLote = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
              "QtdCTePorLote",
              "Quantidade de CT-e por lote de envio a sefaz.", "10");

            // Per its description, this is the interval in minutes between reloads of these
            // parameters; CarregarParametros itself does not schedule anything.
            TempoPadraoParametrosRecarregar = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
                           "TempoPadraoParametrosRecarregar", "Intervalo (em minutos) para recarregar os parametros do serviço.", "5");

            processarDadosAuxiliaresGerenciadoraRisco = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                          "processarDadosAuxiliaresGerenciadoraRisco",
                          "Habilita a importação/atualização de dados auxiliares de integração com gerenciadoras de risco.", "false", "DadosAuxiliares");

            // The integration switch and its interval below share the label "Integração FUSIONDMS"
            // and the extra true argument.
            processarIntegracaoFUSION = (bool)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Boolean,
                          "processarIntegracaoFUSION",
                          "Habilita a integração da roteirização com a empresa FUSION.", "false", true, "Integração FUSIONDMS");

            TempoPadraoIntegracaoFusion = (int)_parametroRepositorio.RetornaValor(CodigoServico, enuFormatoCampo.Integer,
               "TempoPadraoIntegracaoFusion",
               "Intervalo (em minutos) entre cada turno de processamento.", "5", true, "Integração FUSIONDMS");
        }

        /// <summary>
        /// Every property except processarExtratoCreditosValePedagio is assigned by
        /// CarregarParametros. All are public setters, so a caller can override a value until the
        /// next reload replaces it.
        /// </summary>
        public bool processarDadosAuxiliaresGerenciadoraRisco { get; set; }
        public bool processarGNRE { get; set; }
        public int qtdTentativasGNRE { get; set; }
        public bool processarREINF { get; set; }
        /// <summary>
        /// Not read by CarregarParametros: it stays false unless a caller sets it, and reloading
        /// does not change it.
        /// </summary>
        public bool processarExtratoCreditosValePedagio { get; set; }
        public bool logDebug { get; set; }
        public bool logError { get; set; }
        public bool logWarning { get; set; }
        public bool logSQL { get; set; }
        public bool primeiraExecucao { get; set; }
        /// <summary>
        /// Interval values hold whatever number the store returns. Units differ by setting: minutes
        /// for most, milliseconds for TempoPadraoNFeDownloadXML, and minutes or seconds for
        /// TempoPadraoProcessamento depending on TipoIntervaloProcessamento.
        /// </summary>
        public int TempoPadraoProcessamento { get; set; }
        public int TipoIntervaloProcessamento { get; set; }
        public int TempoPadraoProcessamentoCTeAguardandoProcessamento { get; set; }
        public int TempoPadraoNFeDownloadXML { get; set; }
        public int TempoPadraoSemParar { get; set; }
        public int TempoPadraoREINF { get; set; }
        public int TempoPadraoGNRE { get; set; }
        public int TempoPadraoDadosAuxiliares { get; set; }
        public int TempoPadraoNFe { get; set; }
        public int TempoPadraoNFe_EventoMDE { get; set; }
        public int TempoPadraoMDFEEncerramento { get; set; }
        public int TempoPadraoPEFEncerramento { get; set; }
        public int TempoPadraoDownloadXML { get; set; }
        public int TempoPadraoFilaCancelamento { get; set; }
        public int TempoPadraoAverbacao { get; set; }
        public string EDIWS_RaizUrl { get; set; }
        public bool processarCTe { get; set; }
        public bool processarNFSe { get; set; }
        public bool processarNFe { get; set; }
        public bool processarNFe_EventoMDE { get; set; }
        public bool processarPEF { get; set; }
        public bool processarMDFe { get; set; }
        public bool processarGerenciamentoRisco { get; set; }
        public bool processarValePedagio { get; set; }
        public bool processarEncerramentoAutomaticoMDFE { get; set; }
        public bool processarEncerramentoAutomaticoPEF { get; set; }
        public bool processarSomenteTipoInclusaoEspecifica { get; set; }
        public bool processarCTeAguardandoProcessamento { get; set; }
        public bool processarSemParar { get; set; }
        /// <summary>
        /// Each reload replaces these lists with new List&lt;int&gt; instances, so a reference kept
        /// from before a reload keeps the old codes.
        /// </summary>
        public List<int> TipoInclusaoCTe { get; set; }
        public List<int> TipoInclusaoNFSe { get; set; }
        public List<int> TipoInclusaoNFe { get; set; }
        public List<int> TipoInclusaoNFe_EventoMDE { get; set; }
        public List<int> TipoInclusaoPEF { get; set; }
        public List<int> TipoInclusaoMDFe { get; set; }
        public List<int> TipoInclusaoGR { get; set; }
        public int DiaAnteriorProcessarDocumento { get; set; }
        public bool DownloadXMLChaveAcesso { get; set; }
        public bool processarFilaCancelamento { get; set; }
        public bool processarAverbacaoCTe { get; set; }
        public bool processarAverbacaoNFS { get; set; }
        public bool processarAverbacaoMDFe { get; set; }
        public bool processarAverbacaoColeta { get; set; }
        public bool processarAverbacaoRecibo { get; set; }
        public int QtdCTePorLote { get; set; }
        public int TempoPadraoParametrosRecarregar { get; set; }
        /// <summary>
        /// Read first in CarregarParametros and forwarded to SetAtualizarInformacoesServico along
        /// with four parameter names.
        /// </summary>
        public bool AtualizarInformacoesServico { get; set; }
        public bool processarIntegracaoFUSION { get; set; }
        /// <summary>
        /// Paired with processarIntegracaoFUSION under the same label, and read last, so it is the
        /// final property updated by a successful reload.
        /// </summary>
        public int TempoPadraoIntegracaoFusion { get; set; }
    }
}
