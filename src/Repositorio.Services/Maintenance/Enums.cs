/*
 * Gathers the numeric codes used across the services as enums nested in one class, grouped by
 * service or subsystem, plus three static classes of int constants. ConsultaParametro derives from
 * this class to reach enuFormatoCampo, whose value it writes as an int into formatoparametro, so
 * changing a number here changes the meaning of rows already stored. Several enums give more than
 * one name to the same value; for such a value Enum.ToString may return any of its names, and a
 * switch may hold only one case label for it.
 */
#region Using
using System;
#endregion Using

namespace Repositorio.Services.Maintenance
{
    /// <summary>
    /// Has no fields or methods of its own; it only holds nested types, so deriving from it adds
    /// nothing but those names.
    /// </summary>
    public class Enums
    {
        #region Serviços
        /// <summary>
        /// Values are not contiguous: 26, 31 and 34 have no name. Enumerating by numeric range
        /// would therefore hit values without a member, although a cast such as
        /// (enuCodigoServico)26 still compiles.
        /// </summary>
        public enum enuCodigoServico
        {
            MDService = 1,
            CleanService = 2,
            AverbacaoService = 3,
            APDAService = 4,
            IDEEService = 5,
            CalteLio = 6,
            EDIWS = 7,
            Ava_XMLDISTRIBUICAOService = 8,
            ServicoProcessarNotaFiscalServico = 9,
            FensaBex = 10,
            AvaMobile = 11,
            AvaNotaFiscalSimples = 12,
            AvaCont = 13,
            Ava_E = 14,
            AvaProcessarNumeracao = 15,
            AvaOmnilink_IAS = 16,
            AvaImportaNotaFiscalSImples = 17,
            AvaImportEdi = 18,
            AvaAuditoria = 19,
            AvaProc = 20,
            AvaWebRPT = 21,
            AvaImpressao = 22,
            AvaTracert = 23,
            MelbeLixAutomatico = 24,
            AvaImportacao = 25,
            AvaExportacao = 27,
            KnLogin = 28,
            AvaExportacaoDocumento = 29,
            AvaRastreamento = 30,
            AvaIntegracao = 32,
            DratevioIWS = 33,
            MelbeLixSvc3 = 35
        }

        #endregion Serviços

        #region Formatos de Campo
        public enum enuFormatoCampo
        {
            Varchar = 1,
            Integer = 2,
            Boolean = 3,
            Numeric = 4,
            DateTime = 5,
            BigInt = 6
        }
        #endregion Formatos de Campo

        #region Rotinas de Emissão Automática
        /// <summary>
        /// Only the values 1 to 15 exist. Every member after Transmitir is an alias except
        /// AverbarDocumentoPosEmissao (14) and ProcessarValePedagio (15). For example,
        /// ProcessarRetornoLote, ProcessarDocumentoEletroncio and
        /// ROTINA_PROCESSAMENTO_DOCUMENTO_ELETRONICO all equal Transmitir, 13.
        /// </summary>
        public enum enuRotinaEmissaoAutomatica
        {
            GerarConhecimento = 1,
            GerarNotaFiscalServiço = 2,
            GerarRedespachoRecebido = 3,
            GerarManifesto = 4,
            GerarRedespachoContratado = 5,
            GerarProgramaCaoEmbarque = 6,
            GerarTransporte = 7,
            GerarAfretamento = 8,
            GerarPagamentoEletronico = 9,
            GerarManifestoEletronico = 10,
            GerarGerenciamentoRisco = 11,
            TrocarNumeroDefinitivo = 12,
            Transmitir = 13,
            ProcessarRetornoLote = Transmitir, ProcessarDocumentoEletroncio = Transmitir, ROTINA_PROCESSAMENTO_DOCUMENTO_ELETRONICO = Transmitir,
            /// <summary>
            /// EncerraMDFeAnteriorEmAberto equals GerarManifestoEletronico (10) and PEF equals
            /// GerarPagamentoEletronico (9), so each compares equal to its target.
            /// </summary>
            EncerraMDFeAnteriorEmAberto = GerarManifestoEletronico, PEF = GerarPagamentoEletronico, AverbarDocumentoPosEmissao = 14, ProcessarValePedagio = 15,
            Coleta = GerarManifesto, Afretamento = GerarAfretamento, PreparaCTeNFSeMDFesPendentes = GerarManifestoEletronico, ImportaThreadMDFe = GerarManifestoEletronico,
            GeraProgramacaoEmbarqueColeta = GerarProgramaCaoEmbarque, GeraRedespachoColeta = GerarRedespachoContratado, gerarpef_ton = GerarPagamentoEletronico,
            GeracaoTransporte = GerarTransporte, ProcessarTransporterFuturo = GerarTransporte, ImportaComplemento = GerarConhecimento
        }
        #endregion Rotinas de Emissão Automática

        #region Enum Tipo Log Arquivo
        #region enuTipoLog
        /// <summary>
        /// Four levels with aliases. Erro, ERRO, ERROR, TRATARERRO and Exception are 2, Alerta is
        /// 3, and Info through Success are 1, so logging with Success is the same as logging with
        /// Debug.
        /// </summary>
        public enum enuTipoLog
        {
            Debug = 1,
            Error = 2,
            Warning = 3,
            SQL = 4,
            Erro = Error, ERRO = Error, ERROR = Error, TRATARERRO = Error, Exception = Error,
            Alerta = Warning,
            Info = Debug, Informacao = Debug, Information = Debug, Trace = Debug, Operacao = Debug, Pendencia = Debug, Success = Debug
        }
        #endregion enuTipoLog
        #endregion Enum Tipo Log Arquivo

        #region Processamento de documentos eletrônicos (Ava_E)
        /// <summary>Tipo de documento dos logs de emissão automática (158 lote, 76 vale-pedágio).</summary>
        public enum enuTipoDocumentoAutomatico { ValePedagio = 76, Lote = 158 }

        /// <summary>Situação do lote de documentos eletrônicos (documentoeletronicolote.situacao).</summary>
        public enum enuStatusLote { Gerado = 1, Transmitido = 2 }
        /// <summary>
        /// Names only the value 4; any other situation has to be compared as a raw int or a cast.
        /// </summary>
        public enum enuDocumentoSituacao { Erro = 4 }

        /// <summary>Sincronizar com a sefaz (documentoeletronicolote_documento.sincronizarsefaz).</summary>
        public enum enuSimNao { Sim = 1, Nao = 2, Concluido = 2 }

        /// <summary>
        /// CTe is an alias of Cte, both 6, so either spelling matches the same stored value.
        /// </summary>
        public enum enuDocumentoEletronicoTipo { Cte = 6, CTe = Cte }

        /// <summary>Situação da NFS-e (notafiscalservico.situacaonfse) e do download do XML da manifestação.</summary>
        public enum enuStatusAutorizacao { RetornoNaoComprovadoEnvio = 1, Todos = 2, Incluir = 5 }

        /// <summary>Tipo do evento registrado (documentoeletronicoeventoregistrado.tipoevento).</summary>
        public enum enutipoevento { EventoDocumentoEletronico = 1, ManifestacaoDestinatario = 2 }

        public enum enuTipoRetornoJson { Grupo_Empresa = 1 }
        #endregion Processamento de documentos eletrônicos (Ava_E)

        #region Importação de documentos eletrônicos (IDEEService)
        /// <summary>
        /// enuIDEETipoDocumento.CTE below also has the value 6, but as a separate enum type it
        /// needs a cast to be compared with this one.
        /// </summary>
        public enum enuTipoDocumentoEletronico { CTe = 6 }
        public enum enuIDEETipoDocumento { CTE = 6, NFE = 12, MDFE = 142 }
        /// <summary>
        /// Uses the same 1 for yes and 2 for no as enuCancelarDocumentoIDEE and enuSituacaoSimNao,
        /// yet the types are distinct and their values need a cast to be compared.
        /// </summary>
        public enum enuGeradoDocumentoIDEE { Sim = 1, Nao = 2 }
        public enum enuCancelarDocumentoIDEE { Sim = 1, Nao = 2 }
        /// <summary>xmldocumentoeletronico.emissaoterceiro: documento emitido fora do sistema (importado de terceiro).</summary>
        public enum enuIntegracaoTerceiro { Terceiro = 1, Proprio = 2 }
        public enum enuOperacao { Insercao = 1 }
        /// <summary>averbacaoseguro.evento</summary>
        public enum enuTipoEvento { Averbação = 1 }
        /// <summary>Código do serviço dono do parâmetro (5 = IDEEService) e nome do parâmetro em gerenciamentoservico_parametro.</summary>
        public enum enuParametro { AIE_Empresa = 5 }
        /// <summary>
        /// Members have no explicit values, so they are 0 and 1, and default(enuParametroSub) is
        /// the first one.
        /// </summary>
        public enum enuParametroSub { UltimaNSUImportadaZENRIVIK, UltimaNSUImportadaZENRIVIK_CTeCancelado }
        #endregion
        #region Exportação de arquivos (MelbeLixSvc3)
        /// <summary>
        /// Envio equals EMAIL (1), Exportacao DIRETORIO (2), EnvioFTP FTP (3), EnvioFTPS SFTP (4)
        /// and EnvioWebService WEBSERVICE (5). Its numbers match enuTipoDestino member for member,
        /// but the two are separate types.
        /// </summary>
        public enum enuTipoEnvio { EMAIL = 1, DIRETORIO = 2, FTP = 3, SFTP = 4, WEBSERVICE = 5, Envio = EMAIL, Exportacao = DIRETORIO, EnvioFTP = FTP, EnvioFTPS = SFTP, EnvioWebService = WEBSERVICE }
        public enum enuTipoDestino { Email = 1, Diretorio = 2, FTPServidor = 3, FTPSServidor = 4, WebService = 5 }
        public enum enuStatus { Ativo = 1, Inativo = 2 }
        public enum enuSituacaoSimNao { Sim = 1, Nao = 2 }
        public enum enuEmailTipo { Html = 2 }
        /// <summary>
        /// LINK_DOWNLOAD is an alias of Link, both 2.
        /// </summary>
        public enum enuEmailModoEnvioAnexo { Link = 2, LINK_DOWNLOAD = Link }
        public enum enuExportacaoDocumentoTipoSaida { Relatorio = 2 }
        public enum enuTipoExportacao { WEB_SERVICE_GET = 2, ExportacaoRetorno = 4 }
        public enum enuWSTipoClient { HttpClient = 1, NaoAplicavel = 2 }
        public enum enuWSMetodoEnvio { POST = 2 }
        public enum enuWSTipoConteudo { JSon = 2 }
        public enum enuWSTipoAutenticacao { None = 1 }
        public enum enuSituacaoExportacaoDocumentoDestinoHorarioStatus { ExecucaoOK = 2 }
        public enum enuTipoArmazenamentoArquivo { BancoDados = 2 }
        public enum enuTipoArquivo { Dados = 1 }
        /// <summary>
        /// Seven parameter kinds numbered 1 to 7, with no aliases.
        /// </summary>
        public enum enuExportacaoArquivo_parametro_Tipo { TABELA = 1, QUERY = 2, BOLEANO = 3, DATA = 4, STRING = 5, TIPOINTEIRO = 6, DATAHORA = 7 }
        public enum enuExportacaoArquivo_parametro_TipoData { RELATIVA = 1, MASCARA = 2, INICIOMESATUAL = 3, FINALMESATUAL = 4 }
        public enum enuExportacaoAutomatica { Minuto = 1, Segundo = 2 }
        public enum ExportacaoArquivoSituacao { Concluido = 2, ErroEnvio = 3 }
        public enum ExportacaoArquivoRegistroPai { Sim = 1 }
        /// <summary>
        /// No member has the value 2.
        /// </summary>
        public enum ExportacaoArquivoArquivoBinarioSituacao { Pendente = 1, ErroEnvio = 3, Reprocessar = 4 }
        public enum ExportacaoArquivoArquivoBinarioTipo { Envio = 1, Retorno = 2 }
        public enum ExportacaoArquivoTipoArmazenamento { Anexo = 1 }
        public enum ExportacaoArquivoWSTipoConteudo { XML = 1, JSON = 2, PDF = 3 }
        public enum ExportacaoArquivoWSTipoClient { HttpClientAsync = 1, WebRequest = 2, HttpClientSync = 3 }
        public enum enuOcorrenciaEmailSituacao { Aberta = 1 }
        /// <summary>
        /// Plain int constants instead of an enum, so they compare with int values without a cast;
        /// being const, their values are copied into every assembly that uses them at compile time.
        /// </summary>
        public static class ExportacaoArquivoSituacao_Enum { public const int pProcessado_Bancodados = 1, pArmazenado = 2, pErroArmazenamento = 3, pProcessado_Arquivo = 4; }
        public static class TipoArquivo_Enum { public const int pPrincipal = 1; }
        /// <summary>
        /// pBancoDados is 1 here, while enuTipoArmazenamentoArquivo.BancoDados is 2, so the two
        /// cannot stand for each other.
        /// </summary>
        public static class TipoArmazenamentoExportacao_Enum { public const int pBancoDados = 1; }
        #endregion Exportação de arquivos (MelbeLixSvc3)
        #region Distribuição de XML (Ava_XMLDISTRIBUICAOService)
        /// <summary>Situação de cada arquivo do documento da solicitação de download do SAC (sac_solicitacaodownloaddocumento).</summary>
        public enum enuSACXMLSituacao { Pendente = 1, Processado = 2, Erro = 3, Forcado = 4 }
        /// <summary>armazenamentosincronizacao.situacao (2 sincronizado, gravado pelo servidor de impressão).</summary>
        public enum enuArmazenamentoSincronizacaoSituacao { Pendente = 1 }
        #endregion Distribuição de XML (Ava_XMLDISTRIBUICAOService)

        #region Geração automática de documentos (FensaBex)
        /// <summary>Tipo de log de GravarLogDocumentoAutomatico (2 erro, 3 atenção).</summary>
        public enum enuLogProcesso { Error = 2, Atencao = 3 }

        /// <summary>Tipo de documento de origem do monitor de faturamento (gerardocumentoautomatico.tipodocumento).</summary>
        public enum enuDocumentoAutomatico { Coleta = 27, ProgramacaoEmbarque = 202 }

        /// <summary>Tipo de transação enviada às administradoras de PEF.</summary>
        public enum enuTipoTransacaoPEF { ValePedagio = 2 }
        #endregion Geração automática de documentos (FensaBex)
    }
}
