#region Using
using System;
#endregion Using

namespace Repositorio.Services.Maintenance
{
    public class Enums
    {
        #region Serviços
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
            Coleta = GerarManifesto, Afretamento = GerarAfretamento, PreparaCTeNFSeMDFesPendentes = GerarManifestoEletronico, ImportaThreadMDFe = GerarManifestoEletronico,
            GeraProgramacaoEmbarqueColeta = GerarProgramaCaoEmbarque, GeraRedespachoColeta = GerarRedespachoContratado, gerarpef_ton = GerarPagamentoEletronico,
            GeracaoTransporte = GerarTransporte, ProcessarTransporterFuturo = GerarTransporte, ImportaComplemento = GerarConhecimento
        }
        #endregion Rotinas de Emissão Automática

        #region Enum Tipo Log Arquivo
        #region enuTipoLog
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
