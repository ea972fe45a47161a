/*
 * Builds the e-mail attachments of an electronic document: a PDF and an XML file, both named by
 * NomeArquivo as prefix, underscore, NumeroSequencia and extension. GerarPDF takes the PDF from
 * the EDIWS DANFSe service for an electronically issued NFS-e when the EDIWS root URL is given,
 * and from the WebRPT report server in every other case. GerarXML reads the stored XML through a
 * database function, choosing the event from the document type and the e-mail purpose. Both return
 * null instead of throwing, and GerarPDF also reports the reason through its out parameter.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text;

using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.Entidades.Funcoes;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using Repositorio.Services.WS.AvaWebRPT;
using Repositorio.Util;
using static Repositorio.Services.Maintenance.Enums;

namespace Repositorio.Services.AvaProc
{
    /// <summary>Arquivos anexados aos e-mails dos documentos: o PDF (servidor de relatórios WebRPT, ou o DANFSe do EDIWS) e o XML.</summary>
    public partial class AvaProc
    {
        /// <summary>
        /// PDF do documento pelo WebRPT em pAvaWebRPT_Url: o relatório Relatorios/&lt;tipodocumento&gt;.rpt sob pDrateVioCaminhoSistema, pelo
        /// caminho ou pelo conteúdo conforme AvaWebRPT_UtilizarCaminhoRPT (o caminho quando não há ParametroSistema), com os parâmetros de
        /// parametroRelatorio; a NFS-e eletrônica, quando pEDIWS_RaizUrl é informada, pelo DANFSe do EDIWS (NFSe.GerarDANFSe).
        /// Devolve o anexo "&lt;sigla&gt;_&lt;número&gt;.pdf", ou null com o motivo em pMensagem.
        /// </summary>
        public logemailenviado_anexo GerarPDF(fnc_avaproc_filaemail pDoc, int pFinalidade, unidade_parametro pUnidadeParametro, string pDrateVioCaminhoSistema,
            string pAvaWebRPT_Url, out string pMensagem, Transacao pTransacao, LogIncluir plog, string pEDIWS_RaizUrl)
        {
            // Cleared first, so a successful call leaves pMensagem null.
            pMensagem = null;
            try
            {
                string nomeArquivo = NomeArquivo(pDoc, ".pdf");
                byte[] conteudo;
                // All three conditions are needed; without pEDIWS_RaizUrl an electronic NFS-e
                // falls back to the WebRPT report.
                if (pDoc.tipodocumento == (int)DocumentoEletronicoTipo.NFSe && pDoc.EmissaoEletronica == (int)DocumentoEletronicoTipoEmissao.Eletronica &&
                    !string.IsNullOrEmpty(pEDIWS_RaizUrl))
                {
                    using (var svcNFSe = new Repositorio.Services.WS.NFSe.NFSe())
                    {
                        // TrimEnd removes trailing slashes so the root and the service path are
                        // joined by exactly one slash.
                        svcNFSe.Url = pEDIWS_RaizUrl.TrimEnd('/') + "/DrateVio/EDIWS/NFSe.asmx";
                        // The nullable document keys are read with .Value, so a missing key throws
                        // and ends in the catch below.
                        conteudo = svcNFSe.GerarDANFSe(pDoc.Grupo, pDoc.Empresa, pDoc.Filial.Value, pDoc.Unidade.Value, pDoc.DiferenciadorNumero.Value,
                            pDoc.Serie.Value, pDoc.NumeroSequencia.Value);
                    }
                }
                else
                {
                    // With pDrateVioCaminhoSistema null the path is relative; for example,
                    // tipodocumento 6 gives Relatorios\6.rpt.
                    string relatorio = Path.Combine(pDrateVioCaminhoSistema ?? "", "Relatorios", pDoc.tipodocumento + ".rpt");
                    // When ParametroSistema is null or the flag is true, the server receives only
                    // the path. Otherwise the file is read here and its bytes are sent, so it must
                    // exist on this machine.
                    bool utilizarCaminho = ParametroSistema?.AvaWebRPT_UtilizarCaminhoRPT ?? true;
                    // The ConnDB connection details are passed in conexaoBD for the report to use.
                    // A missing ConnDB entry throws and ends in the catch.
                    var conexao = new ConnectionString(ConfigurationManager.ConnectionStrings["ConnDB"].ProviderName, ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString);
                    using (var svcWebRPT = new WebRPT())
                    {
                        svcWebRPT.Url = pAvaWebRPT_Url;
                        var retorno = svcWebRPT.GerarPDF(new SolicImp
                        {
                            versao = "1.00",
                            RPT = new[] { new Rpt {
                                nome = Path.GetFileName(relatorio),
                                caminhoRPT = utilizarCaminho ? relatorio : null,
                                arquivoRPT = utilizarCaminho ? null : File.ReadAllBytes(relatorio),
                                conexaoBD = new ConexaoBD { servidor = conexao.Servidor, porta = conexao.Porta, banco = conexao.NomeBanco, usuario = conexao.Usuario, senha = conexao.Senha },
                                impList = new[] { new ImpItem { nomePDF = nomeArquivo, paramList = parametroRelatorio(pDoc.tipodocumento, pDoc).ToArray() } } } }
                        });
                        // A success status is not enough: the first returned item must also carry
                        // generated bytes, or the call counts as failed.
                        if (retorno.situacaoProcessamento != Situacaoprocessamento.Sucesso || retorno.retImpList?.FirstOrDefault()?.arquivoGerado == null)
                        {
                            pMensagem = string.Format("Não foi possível gerar o PDF do relatório {0}: {1}", relatorio, retorno.mensagemRespota);
                            plog.GravarLog(enuTipoLog.Warning, ToString() + ".GerarPDF", pMensagem, null, pDoc.tipodocumento, pDoc.Grupo, pDoc.Empresa, pDoc.Filial, pDoc.Unidade,
                                pDoc.DiferenciadorNumero, pDoc.Serie, pDoc.NumeroSequencia, pDoc.CnpjCpfCodigoEmissor);
                            // This path logs a Warning and returns null without throwing;
                            // unexpected exceptions are logged as Error in the catch.
                            return null;
                        }
                        conteudo = retorno.retImpList[0].arquivoGerado;
                    }
                }
                return new logemailenviado_anexo { nomearquivo = nomeArquivo, conteudoarquivo = conteudo };
            }
            catch (Exception e)
            {
                pMensagem = e.Message;
                plog.GravarLog(enuTipoLog.Error, ToString() + ".GerarPDF", null, null, pDoc.tipodocumento, pDoc.Grupo, pDoc.Empresa, pDoc.Filial, pDoc.Unidade,
                    pDoc.DiferenciadorNumero, pDoc.Serie, pDoc.NumeroSequencia, pDoc.CnpjCpfCodigoEmissor, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
                return null;
            }
        }

        /// <summary>
        /// XML do documento (o do evento de cancelamento nas finalidades de cancelamento; o da CC-e) por fnc_documentoeletronico_exportarxml,
        /// como anexo; null quando não é para enviar o XML ou ele não foi encontrado.
        /// </summary>
        private logemailenviado_anexo GerarXML(int pTipoDocumento, fnc_avaproc_filaemail pDoc, int pFinalidade, unidade_parametro pUnidadeParametro, bool pEnviarXml,
            Transacao pTransacao, LogIncluir plog)
        {
            if (!pEnviarXml)
                return null;

            // EnvioXmlPdfCliente is handled like Cancelamento: both use the -canc.xml name and,
            // unless the document is a CC-e, the cancellation event.
            bool cancelamento = pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.Cancelamento || pFinalidade == (int)DocumentoEletronicoEmailTipoMensagem.EnvioXmlPdfCliente;
            int tipoEvento = pTipoDocumento == (int)DocumentoEletronicoTipo.CCe ? (int)enuDocumentoEletronicoTipoEvento.CartaCorrecao
                : cancelamento ? (int)enuDocumentoEletronicoTipoEvento.Cancelamento : (int)enuDocumentoEletronicoTipoEvento.Null;
            // A CC-e is looked up under the type held in tipodocumentoCCe (0 when absent),
            // together with the CartaCorrecao event.
            int tipoDocumento = pTipoDocumento == (int)DocumentoEletronicoTipo.CCe ? pDoc.tipodocumentoCCe.GetValueOrDefault() : pTipoDocumento;

            // Only the first returned row is used; no row and an empty conteudoxml are both
            // treated as not found.
            var xml = new fnc_documentoeletronico_exportarxmlFuncao(pTransacao.getContext()).Executar(tipoDocumento, pDoc.ChaveAcesso, tipoEvento).FirstOrDefault();
            if (string.IsNullOrEmpty(xml?.conteudoxml))
            {
                plog.GravarLog(enuTipoLog.Warning, ToString() + ".GerarXML", "Não foi possível obter o XML do documento.", null, pTipoDocumento, pDoc.Grupo, pDoc.Empresa,
                    pDoc.Filial, pDoc.Unidade, pDoc.DiferenciadorNumero, pDoc.Serie, pDoc.NumeroSequencia, pDoc.CnpjCpfCodigoEmissor);
                return null;
            }
            return new logemailenviado_anexo { nomearquivo = NomeArquivo(pDoc, cancelamento ? "-canc.xml" : ".xml"), conteudoarquivo = Encoding.UTF8.GetBytes(xml.conteudoxml) };
        }

        /// <summary>"&lt;sigla&gt;_&lt;número&gt;" do documento ("DOC&lt;tipo&gt;" para os tipos sem sigla) e a extensão.</summary>
        private static string NomeArquivo(fnc_avaproc_filaemail pDoc, string pExtensao)
        {
            // Only these six type codes use SiglaDocumento. Any other type gets DOC plus its code;
            // for example, type 57 with number 123 and ".pdf" gives DOC57_123.pdf.
            bool temSigla = new[] { 6, 10, 12, 13, 59, 142 }.Contains(pDoc.tipodocumento);
            return string.Format("{0}_{1}{2}", temSigla ? SiglaDocumento(pDoc.tipodocumento) : "DOC" + pDoc.tipodocumento, pDoc.NumeroSequencia, pExtensao);
        }
    }
}
