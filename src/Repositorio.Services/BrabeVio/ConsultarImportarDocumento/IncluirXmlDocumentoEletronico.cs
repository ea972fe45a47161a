/*
 * Records electronic fiscal document XML (CT-e, NF-e, MDF-e, or a cancellation event for one of
 * them) in the xmldocumentoeletronico table, using a transaction and logger supplied by the
 * caller. IncluirXmlDocumentoEletronico works out the document kind from the tags it contains. For
 * a cancellation event it stamps cancellation data onto rows already stored under the same access
 * key. For a plain document it inserts a new row unless that key is already present. Failures are
 * written through LogIncluir and reported to the caller as a null return.
 * ThreadImportarDocumentoEletronicoEmitido builds its own Transacao and LogIncluir, runs
 * ProcessarImportarDocumentoEletronicoEmitido with them, and sends any escaping exception to the
 * Windows event log.
 */
using Repositorio.DAL.Contexto;
using Repositorio.DAL.Funcoes;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Services.Maintenance;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.Util;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Repositorio.Services.BrabeVio
{
    public partial class ConsultarImportarDocumento
    {

        /// <summary>
        /// Returns the access key handled (the document key, or the cancelled key for an event), an
        /// empty string for an event whose tpEvento is not 110111, and null after any logged
        /// failure or exception. An already-imported key still returns the key, so callers cannot
        /// tell a new insert from a duplicate. Optional insurer values are copied onto inserted
        /// rows only, and pNSU is used only in the exception log.
        /// </summary>
        private string IncluirXmlDocumentoEletronico(Transacao pTransacao, LogIncluir
            plog, int pGrupo, int pEmpresa, int pFilial, XmlDocument pXML, string pNomeArquivo, int
            pTipoInclusaoXmlDocumentoEletronico, string pNomeSeguradora = null, string
            pCNPJSeguradora = null, string pNumeroApoliceSeguradora = null, string
            pProtocoloAverbacaoSeguradora = null, string pNSU = null)
        {
            // Declared outside the try so the catch block can log whatever key was read before a
            // failure; it is still empty if the failure came earlier.
            string
                chaveacesso = "";
            try
            {
                string
                    chaveacessonota = "";
                string
                    versaolayout = "";
                string
                    cnpjcpfcodigoemissor = "";
                Int32
                    tipodocumento = 0;
                Boolean
                    cancelado = false;
                // Document kind is decided by probing tag names in a fixed order, and the first
                // match wins. The order is infCte, procEventoCTe, infNFe, procEventoNFe, infMDFe,
                // procEventoMDFe. The first match sets tipodocumento and whether the file is a
                // cancellation event.
                XmlNode
                    registro = pXML.GetElementsByTagName("infCte")[0];
                if (registro != null)
                {
                    tipodocumento = (int)enuIDEETipoDocumento.CTE;
                    cancelado = false;
                }

                if (registro == null)
                {
                    registro = pXML.GetElementsByTagName("procEventoCTe")[0];
                    tipodocumento = (int)enuIDEETipoDocumento.CTE;
                    cancelado = true;
                }

                if (registro == null)
                {
                    // infNFe is accepted only when the document has no infMDFe element. When both
                    // exist, registro stays null and the later checks decide, so such a file is
                    // read as an MDF-e unless it also holds procEventoNFe.
                    registro = pXML.GetElementsByTagName("infMDFe")[0] == null ? pXML.GetElementsByTagName("infNFe")[0] : null;
                    tipodocumento = (int)enuIDEETipoDocumento.NFE;
                    cancelado = false;
                }

                if (registro == null)
                {
                    registro = pXML.GetElementsByTagName("procEventoNFe")[0];
                    tipodocumento = (int)enuIDEETipoDocumento.NFE;
                    cancelado = true;
                }

                if (registro == null)
                {
                    registro = pXML.GetElementsByTagName("infMDFe")[0];
                    // The infMDFe branches store the literal 142. The later code tests only for
                    // CTE and NFE, so this value sends every lookup down the MDF-e XPath paths.
                    tipodocumento = 142;
                    cancelado = false;
                }

                if (registro == null)
                {
                    registro = pXML.GetElementsByTagName("procEventoMDFe")[0];
                    tipodocumento = 142;
                    cancelado = true;
                }

                // No recognised tag at all: the whole XML is logged as an error and nothing is
                // written.
                if (registro == null)
                {
                    string
                        mensagem = string.Format(
                        "Não foi possível obter a tag principal do xml contido no arquivo: {0}, conteúdo: {1}.",
                        pNomeArquivo, pXML.InnerXml);
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".IncluirXmlDocumentoEletronico", mensagem, null, null, pGrupo, pEmpresa, pFilial);
                    return null;
                }
                // Cancellation path. All values come from infEvento, and each missing or invalid
                // piece logs an error and returns null before any database change.
                if (cancelado)
                {
                    XmlNode
                        infEvento = pXML.GetElementsByTagName("infEvento")[0];
                    if (infEvento == null)
                    {
                        string
                            mensagem = string.Format(
                            "Não foi possível obter a tag principal do xml contido no arquivo: {0}, conteúdo: {1}.",
                            pNomeArquivo, pXML.InnerXml);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".IncluirXmlDocumentoEletronico", mensagem, null, null, pGrupo, pEmpresa, pFilial);
                        return null;
                    }
                    // An XPath starting with // searches the whole document, not just infEvento,
                    // so the first tpEvento anywhere in the file is used. The same holds for every
                    // // path in this method.
                    XmlNode
                        xtpEvento = infEvento.SelectSingleNode("//*[local-name()='tpEvento']");
                    string
                        tpEvento = "";
                    if (xtpEvento != null)
                    {
                        tpEvento = xtpEvento.InnerXml;
                    }

                    // Only tpEvento 110111 is applied. Any other event skips the update and leaves
                    // chaveacessonota empty, so the method returns an empty string.
                    if (tpEvento == "110111")
                    {
                        string path;
                        if (tipodocumento == (int)enuIDEETipoDocumento.CTE)
                        {
                            path = "//*[local-name()='chCTe']";
                        }
                        else if (tipodocumento == (int)enuIDEETipoDocumento.NFE)
                        {
                            path = "//*[local-name()='chNFe']";
                        }
                        else
                        {
                            path = "//*[local-name()='chMDFe']";
                        }
                        XmlNode
                            chNFe = infEvento.SelectSingleNode(path);
                        // If the key element is absent, chNFe is null and reading InnerXml throws.
                        // The outer catch then logs and returns null, rather than the empty-key
                        // branch below.
                        chaveacesso = chNFe.InnerXml;
                        if (string.IsNullOrEmpty(chaveacesso))
                        {
                            string
                                mensagem = string.Format(
                                "Não foi possível obter a chave de acesso do xml contido no arquivo: {0}, conteúdo: {1}.",
                                pNomeArquivo, pXML.InnerXml);
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".IncluirXmlDocumentoEletronico", mensagem, null, null, pGrupo, pEmpresa, pFilial);
                            return null;
                        }
                        XmlNode
                            dhEvento = infEvento.SelectSingleNode("//*[local-name()='dhEvento']");
                        Nullable<DateTime>
                            dtcancelamento = null;
                        if (dhEvento != null)
                        {
                            // Takes only the first date-time in the form yyyy-MM-ddTHH:mm:ss from
                            // dhEvento. Any fraction or UTC offset after the seconds is dropped,
                            // so the stored time is the local time as written, with no zone
                            // conversion.
                            Regex
                                dh = new Regex(@"(\d{4}-\d{2}-\d{2}T\d{2}:\d{2}:\d{2})", RegexOptions.Compiled);
                            Match
                                ma = dh.Match(dhEvento.InnerText.ToString());
                            if (ma.Success)
                            {
                                try
                                {
                                    CultureInfo
                                        provider = new CultureInfo("pt-BR");
                                    // A parse failure is swallowed and leaves dtcancelamento null,
                                    // which the check below turns into a logged error.
                                    dtcancelamento = DateTime.ParseExact(ma.Groups[1].Value,
                                        "yyyy-MM-dd'T'HH:mm:ss", provider);
                                }
                                catch (Exception)
                                {

                                }
                            }
                        }
                        if (dtcancelamento == null)
                        {
                            string
                                mensagem = string.Format(
                                    "Não foi possível obter a data do evento de cancelamento contido no arquivo: {0}, conteúdo: {1}.",
                                    pNomeArquivo, pXML.InnerXml);
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".IncluirXmlDocumentoEletronico", mensagem, null, null, pGrupo, pEmpresa, pFilial);
                            return null;
                        }
                        // The justification sits directly under detEvento for NF-e, but inside
                        // evCancCTe or evCancMDFe for CT-e and MDF-e. The protocol number path
                        // below follows the same split.
                        string
                            path1;
                        if (tipodocumento == (int)enuIDEETipoDocumento.CTE)
                        {
                            path1 = "//*[local-name()='detEvento']/*[local-name()='evCancCTe']/*[local-name()='xJust']";
                        }
                        else if (tipodocumento == (int)enuIDEETipoDocumento.NFE)
                        {
                            path1 = "//*[local-name()='detEvento']/*[local-name()='xJust']";
                        }
                        else
                        {
                            path1 = "//*[local-name()='detEvento']/*[local-name()='evCancMDFe']/*[local-name()='xJust']";
                        }
                        XmlNode
                            xJust = infEvento.SelectSingleNode(path1);
                        string
                            motivocancelamento = "";
                        if (xJust != null)
                        {
                            motivocancelamento = xJust.InnerXml;
                        }
                        if (string.IsNullOrEmpty(motivocancelamento))
                        {
                            string
                                mensagem = string.Format(
                                    "Não foi possível obter a justificafiva do cancelamento contido no arquivo: {0}, conteúdo: {1}.",
                                    pNomeArquivo, pXML.InnerXml);
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".IncluirXmlDocumentoEletronico", mensagem, null, null, pGrupo, pEmpresa, pFilial);
                            return null;
                        }
                        string
                            path2;
                        if (tipodocumento == (int)enuIDEETipoDocumento.CTE)
                        {
                            path2 = "//*[local-name()='detEvento']/*[local-name()='evCancCTe']/*[local-name()='nProt']";
                        }
                        else if (tipodocumento == (int)enuIDEETipoDocumento.NFE)
                        {
                            path2 = "//*[local-name()='detEvento']/*[local-name()='nProt']";
                        }
                        else
                        {
                            path2 = "//*[local-name()='detEvento']/*[local-name()='evCancMDFe']/*[local-name()='nProt']";
                        }
                        XmlNode
                            xnProt = infEvento.SelectSingleNode(path2);
                        Int64
                            numeroprotocolocancelamento = 0;
                        if (xnProt != null)
                        {
                            // A non-numeric or out-of-range nProt makes TryParse yield 0, which is
                            // rejected just after this just like a missing tag.
                            Int64.TryParse(xnProt.InnerXml, out numeroprotocolocancelamento);
                        }
                        if (numeroprotocolocancelamento == 0)
                        {
                            string
                                mensagem = string.Format(
                                    "Não foi possível obter o número do protocolo do cancelamento contido no arquivo: {0}, conteúdo: {1}.",
                                    pNomeArquivo, pXML.InnerXml);
                            plog.GravarLog(enuTipoLog.Error, this.ToString() + ".IncluirXmlDocumentoEletronico", mensagem, null, null, pGrupo, pEmpresa, pFilial);
                            return null;
                        }
                        // Set only after every cancellation field has been checked, so earlier
                        // returns never report this key.
                        chaveacessonota = chaveacesso;
                        using (xmldocumentoeletronicoRepositorio
                            db = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                        {
                            // Matches on the key alone, across every grupo, empresa and filial,
                            // and only rows not yet cancelled. Reprocessing the same event
                            // therefore updates nothing. Zero matches still returns the key.
                            List<xmldocumentoeletronico>
                                consulta =
                                    db.Get(x => x.chaveacesso == chaveacesso && x.numeroprotocolocancelamento == null).ToList();
                            foreach (xmldocumentoeletronico
                                item in consulta)
                            {
                                // Each match is reloaded by its composite key (grupo, empresa,
                                // filial, sequencia) and only the five named columns are updated.
                                // The other stored fields, including conteudoxml, are left as they
                                // were.
                                xmldocumentoeletronico
                                    registroUpdate = db.Find(item.grupo, item.empresa,
                                        item.filial, item.sequencia);
                                registroUpdate.dtalt = DateTime.Now;
                                registroUpdate.dtcancelamento = dtcancelamento;
                                registroUpdate.numeroprotocolocancelamento =
                                    numeroprotocolocancelamento;
                                registroUpdate.motivocancelamento = motivocancelamento;
                                // Flags the row so the cancellation is carried to the generated
                                // IDEE document.
                                registroUpdate.cancelardocumentoidee = (int)enuCancelarDocumentoIDEE.Sim;
                                db.Atualizar(registroUpdate,
                                    "dtalt", "dtcancelamento", "numeroprotocolocancelamento",
                                    "motivocancelamento", "cancelardocumentoidee");
                            }
                            // One SaveAll after the loop commits every matched row together.
                            db.SaveAll();
                        }

                    }

                }
                // Plain-document path. The version comes from the versao attribute of the main
                // element and the key from its Id attribute. A missing attribute throws and ends
                // in the catch block.
                if (!(cancelado))
                {
                    if (tipodocumento == (int)enuIDEETipoDocumento.NFE)
                    {
                        versaolayout = registro.Attributes["versao"].Value;
                        chaveacesso = registro.Attributes["Id"].Value;
                        // Removes every occurrence of the type prefix, so an Id of NFe followed by
                        // the key becomes just the key. CT-e and MDF-e do the same with their own
                        // prefix.
                        chaveacesso = chaveacesso.Replace("NFe", "");
                        // For NF-e the emitter may be identified by CNPJ or CPF. The
                        // null-conditional lets a missing emitter fall to the empty check below,
                        // which logs an error.
                        cnpjcpfcodigoemissor = registro.SelectSingleNode(
                            "//*[local-name()='emit']/*[local-name()='CNPJ' or local-name()='CPF']")?.InnerXml;
                    }
                    else if (tipodocumento == (int)enuIDEETipoDocumento.CTE)
                    {
                        versaolayout = registro.Attributes["versao"].Value;
                        chaveacesso = registro.Attributes["Id"].Value;
                        chaveacesso = chaveacesso.Replace("CTe", "");
                        // CT-e and MDF-e accept only CNPJ and have no null-conditional, so a
                        // missing emitter throws and is handled by the catch block instead of the
                        // empty check.
                        cnpjcpfcodigoemissor = registro.SelectSingleNode(
                            "//*[local-name()='emit']/*[local-name()='CNPJ']")
                            .InnerXml;
                    }
                    else
                    {
                        versaolayout = registro.Attributes["versao"].Value;
                        chaveacesso = registro.Attributes["Id"].Value;
                        chaveacesso = chaveacesso.Replace("MDFe", "");
                        cnpjcpfcodigoemissor = registro.SelectSingleNode(
                                "//*[local-name()='emit']/*[local-name()='CNPJ']").InnerXml;
                    }
                    if (string.IsNullOrEmpty(chaveacesso))
                    {
                        string
                            mensagem = string.Format(
                            "Não foi possível obter a chave de acesso do xml contido no arquivo: {0}, conteúdo: {1}.",
                            pNomeArquivo, pXML.InnerXml);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".IncluirXmlDocumentoEletronico", mensagem, null, null, pGrupo, pEmpresa, pFilial);
                        return null;
                    }
                    if (string.IsNullOrEmpty(versaolayout))
                    {
                        string
                            mensagem = string.Format(
                            "Não foi possível obter a versão do layout do xml contido no arquivo: {0}, conteúdo: {1}, chaveacesso: {2}.",
                            pNomeArquivo, pXML.InnerXml, chaveacesso);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".IncluirXmlDocumentoEletronico", mensagem, null, null, pGrupo, pEmpresa, pFilial);
                        return null;
                    }
                    if (string.IsNullOrEmpty(cnpjcpfcodigoemissor))
                    {
                        string
                            mensagem = string.Format(
                            "Não foi possível obter o cnpj do emissor do xml contido no arquivo: {0}, conteúdo: {1}, chaveacesso: {2}.",
                            pNomeArquivo, pXML.InnerXml, chaveacesso);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".IncluirXmlDocumentoEletronico", mensagem, null, null, pGrupo, pEmpresa, pFilial);
                        return null;
                    }
                    chaveacessonota = chaveacesso;
                    using (xmldocumentoeletronicoRepositorio
                        db = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                    {
                        // Duplicate detection uses the access key alone, regardless of grupo,
                        // empresa and filial. A second import of the same key from another filial
                        // is logged at Debug and skipped.
                        xmldocumentoeletronico
                            verifica = db.Get(x => x.chaveacesso == chaveacesso).FirstOrDefault();
                        if (verifica == null)
                        {
                            xmldocumentoeletronico
                                novo = new xmldocumentoeletronico();
                            novo.grupo = pGrupo;
                            novo.empresa = pEmpresa;
                            novo.filial = pFilial;
                            // The sequence number is drawn per table and per grupo/empresa/filial,
                            // and together they form the key used by Find in the cancellation
                            // path.
                            novo.sequencia = new fnc_sequenceFuncao(pTransacao.getContext()).Executar("xmldocumentoeletronico", pGrupo, pEmpresa, pFilial);
                            novo.dtinc = DateTime.Now;
                            novo.tipodocumento = tipodocumento;
                            novo.cnpjcpfcodigoemissor = cnpjcpfcodigoemissor;
                            novo.versaolayout = versaolayout;
                            novo.chaveacesso = chaveacesso;
                            // The whole XML text is stored, not just the main element.
                            novo.conteudoxml = pXML.InnerXml;
                            novo.tipoinclusao = pTipoInclusaoXmlDocumentoEletronico;
                            novo.operacao = (int)enuOperacao.Insercao;

                            // New rows start as not yet turned into an IDEE document.
                            novo.geradodocumentoidee = (int)enuGeradoDocumentoIDEE.Nao;
                            novo.cnpjcpfcodigoseguradora = pCNPJSeguradora;
                            novo.nomeseguradora = pNomeSeguradora;
                            novo.numeroapoliceseguradora = pNumeroApoliceSeguradora;
                            novo.protocoloaverbacaoseguradora = pProtocoloAverbacaoSeguradora;
                            db.IncluirXmlDocumentoEletronico(novo);
                        }
                        else
                        {
                            // Already-present keys are not treated as errors: the skip is logged
                            // at Debug level and the key is still returned.
                            string
                                mensagem = string.Format("Xml já importado, chaveacesso: {0}, arquivo: {1}.",
                                chaveacesso, pNomeArquivo);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".IncluirXmlDocumentoEletronico", mensagem, null, null, pGrupo, pEmpresa, pFilial);
                        }
                    }
                }
                return chaveacessonota;
            }
            catch (Exception e)

            {
                // Exceptions from anywhere in the method are logged at Debug level with the
                // exception, the NSU and any key read so far. Returning null makes them look like
                // the validation failures above.
                plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".IncluirXmlDocumentoEletronico", null, null,
                null, pGrupo, pEmpresa, pFilial, null, null, null, null, pNSU, null, chaveacesso,
                null, e, EventoWindowsLog, EventoWindowsFonte);
                return null;
            }
        }

        /// <summary>
        /// Builds and disposes its own Transacao for one processing run. The parameters are not
        /// forwarded to ProcessarImportarDocumentoEletronicoEmitido.
        /// </summary>
        private void ThreadImportarDocumentoEletronicoEmitido(int pGrupo, int pEmpresa,
            int pFilial, int pUnidade)
        {
            try
            {
                using (Transacao
                    tCore = new Transacao())
                {
                    // The logger is bound to the same context as the transaction, so log writes go
                    // through that connection.
                    LogIncluir
                        plog = new LogIncluir(enuCodigoServico.IDEEService, EventoWindowsLog, EventoWindowsFonte, tCore.getContext());
                    // The transaction is handed the logger's GravaLog method before processing
                    // starts, so it is set for every step of the run.
                    tCore.SetProcedureLog(plog.GravaLog);
                    this.ProcessarImportarDocumentoEletronicoEmitido(tCore, plog);
                }
            }
            catch (Exception e)
            {
                // Nothing escapes this method: failures, including those from creating the
                // transaction or logger, go to the Windows event log as errors.
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null,
        EventLogEntryType.Error, e);

            }
        }
    }
}
