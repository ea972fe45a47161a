/*
 * Maps one row returned for the AvaProc e-mail queue: the document's identifying key, access key
 * and emitter, the recipient address, the int send options, an optional linked MDF-e and origin
 * document, the lot and log sequence numbers, and the company names the message template uses.
 */
using System;

namespace Repositorio.Entidades.Funcoes
{
    /// <summary>Documento eletrônico da fila de e-mail (ou de cópia do PDF) do AvaProc, com o destinatário e os campos do modelo.</summary>
    public class fnc_avaproc_filaemail
    {
        public int tipodocumento { get; set; }
        public int Grupo { get; set; }
        public int Empresa { get; set; }
        public int? Filial { get; set; }
        public int? Unidade { get; set; }
        public int? DiferenciadorNumero { get; set; }
        public int? Serie { get; set; }
        public int? NumeroSequencia { get; set; }
        public string ChaveAcesso { get; set; }
        public string CnpjCpfCodigoEmissor { get; set; }
        public DateTime dtemissao { get; set; }
        public int CodigoUsuario { get; set; }
        public int EmissaoEletronica { get; set; }
        public int? tipodocumentoCCe { get; set; }
        public int? NumeroDocumentoCCe { get; set; }
        public string IdEventoCCE { get; set; }
        public long NumeroProtocolo { get; set; }
        public string DestinatarioEmail { get; set; }
        /// <summary>
        /// Typed int rather than bool; compare these against the stored numeric value, not true or
        /// false.
        /// </summary>
        public int EnviarXML_Cliente { get; set; }
        public int EnviarPDF_Cliente { get; set; }
        public int EnviarPDF_Separadamente { get; set; }
        public int EnviarPdfMdfe { get; set; }
        /// <summary>
        /// The MDFe fields repeat the document key (filial, unidade, diferenciador, serie, número)
        /// for a related MDF-e; all but CodigoUsuarioMDFe are nullable, so a row without one
        /// carries nulls here.
        /// </summary>
        public int? FilialMDFe { get; set; }
        public int? UnidadeMDFe { get; set; }
        public int? DiferenciadorNumeroMDFe { get; set; }
        public int? SerieMDFe { get; set; }
        public int? NumeroMDFe { get; set; }
        public int CodigoUsuarioMDFe { get; set; }
        public int? EmissaoEletronicaMDFe { get; set; }
        /// <summary>
        /// Same key pattern for an origin document, plus its access key; every part, including its
        /// type, is nullable.
        /// </summary>
        public int? TipoDocumentoOrigem { get; set; }
        public int? FilialOrigem { get; set; }
        public int? UnidadeOrigem { get; set; }
        public int? DiferenciadorNumeroOrigem { get; set; }
        public int? SerieOrigem { get; set; }
        public int? NumeroSequenciaOrigem { get; set; }
        public string ChaveAcessoOrigem { get; set; }
        public string UfEmissor { get; set; }
        public long NumeroLote { get; set; }
        public long SequenciaDocumentoLote { get; set; }
        public long SequenciaLogEmailEnviado { get; set; }
        public int TipoEmailEnvio { get; set; }
        public int? DesabilitarEnvioAutomaticoAvaExportacao { get; set; }
        public string FilialRazaoSocial { get; set; }
        public string RemetenteRazaoSocial { get; set; }
        public string DestinatarioRazaoSocial { get; set; }
        public string TomadorRazaoSocial { get; set; }
    }
}
