/*
 * Downloads electronic fiscal documents (NF-e and CT-e) from the SEFAZ distribution web services
 * for each active Brazilian branch and stores them in the database. ExecutarProcedimento is the
 * entry point: it loads or reloads ParametroSistema, prunes finished workers, and starts at most
 * one long-running thread per document kind. Each worker repeatedly sweeps active companies and
 * branches and pages through the service by NSU, persisting the last NSU per branch. Each returned
 * docZip is gunzipped to a temp file, optionally stored raw in xmldistribuicaodfe, and either
 * imported into xmldocumentoeletronico or applied as a cancellation. The workers share
 * ParametroSistema, and each kind keeps its own per-CNPJ one-hour backoff map filled when the
 * service answers 656.
 */
using System;
using System.Diagnostics;
using System.Xml;
using CTeXml = Repositorio.Entidades.PelmeLia.CTe.xml.v100;
using Repositorio.Services.Maintenance;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Repositorio.Entidades.PelmeLia.NFe.xml.v100;
using System.IO;
using Repositorio.Util;
using System.Net;
using Repositorio.DAL.Repositorios;
using Repositorio.Entidades.Repositorios;
using Repositorio.Entidades.Funcoes;
using Repositorio.DAL.Contexto;
using static Repositorio.Services.Maintenance.Enums;
using Repositorio.DAL.Funcoes;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;

namespace Repositorio.Services.PelmeLia
{
    /// <summary>
    /// Holds the loaded parameters, the list of worker threads and the two per-CNPJ backoff maps;
    /// the same instance is used both by ExecutarProcedimento and by the worker threads it starts,
    /// so all of them see the same ParametroSistema object.
    /// </summary>
    public class DownloadDFe
    {
        /// <summary>
        /// Moment ParametroSistema was last loaded or reloaded; ExecutarProcedimento compares it
        /// against TempoPadraoParametrosRecarregar minutes to decide when to call
        /// CarregarParametros again.
        /// </summary>
        private DateTime dtHoraCarregamentoParametro;
        /// <summary>
        /// Null until the first ExecutarProcedimento call creates it; later reloads call
        /// CarregarParametros on this same object instead of replacing it, so running worker
        /// threads pick up changed flags and intervals without being restarted.
        /// </summary>
        public CalteLio ParametroSistema;

        #region CT-e
        /// <summary>
        /// Body of the CT-e worker thread: one full sweep per pass, then a pause. Any exception
        /// that escapes a pass ends the thread after being written to the Windows event log;
        /// RemoveThreadLista then sees the thread as no longer alive, and the next
        /// ExecutarProcedimento call can start a new one.
        /// </summary>
        private void ThreadDFeCTe()
        {
            try
            {
                while (true)
                {
                    // A new Transacao and LogIncluir are built for every pass and disposed before
                    // the sleep, so a sweep never reuses the context of the previous one.
                    using (Transacao _Transacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.CalteLio, EventoWindowsLog, EventoWindowsFonte, _Transacao.getContext());
                        // Registers the log's GravaLog with the transaction before any work runs
                        // in this pass.
                        _Transacao.SetProcedureLog(plog.GravaLog);

                        ExecutarProcedimentoCTe(_Transacao, plog);
                    }

                    // The enable flag is checked only after a sweep has finished, so a worker
                    // always completes at least one sweep, and disabling the feature stops it only
                    // at the end of the sweep that is currently running.
                    if (!ParametroSistema.HabilitarCTeDistribuicaoDFe)
                        break;

                    // Pauses for TempoPadraoProcessamento minutes; the value must be zero or
                    // positive, because a negative TimeSpan makes Thread.Sleep throw and that
                    // exception ends the thread through the catch below.
                    Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento));
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// One CT-e sweep over every active company, ordered by grupo and then codigo, and over
        /// each active Brazilian branch that has a CNPJ. Companies with importacaoxmlsefaz equal to
        /// 2 are skipped silently, and companies without a certificate serial are skipped with a
        /// debug log. Branches in the 656 backoff window are also skipped. An exception anywhere
        /// ends the whole sweep for the remaining companies, and it is only logged here.
        /// </summary>
        public void ExecutarProcedimentoCTe(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (empresaRepositorio _IempresaRepositorio = new empresaRepositorio(pTransacao.getContext()))
                {
                    // ToList fixes the set of companies for this sweep before any per-company
                    // query runs on the same context.
                    foreach (empresa empresa in _IempresaRepositorio.Get(x => x.ativoinativo == 1).OrderBy(x => x.grupo).ThenBy(x => x.codigo).ToList())
                    {
                        empresa_configuracao objempresa_configuracao = new empresa_configuracaoRepositorio(pTransacao.getContext()).Find(empresa.grupo, empresa.codigo);
                        if (objempresa_configuracao != null)
                        {
                            // Only the exact value 2 opts a company out; those companies get no
                            // log entry at all, unlike the missing-configuration and
                            // missing-certificate cases.
                            if (objempresa_configuracao.importacaoxmlsefaz != 2)
                            {
                                // The certificate belongs to the company, so without a serial none
                                // of its branches are queried, and the loop moves on to the next
                                // company.
                                if (string.IsNullOrEmpty(objempresa_configuracao.numeroserialcertificadodigital))
                                {
                                    string msg = string.Format("Grupo: {0}, Empresa: {1} não possui certificado digital preenchido.", objempresa_configuracao.grupo, objempresa_configuracao.empresa);
                                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarProcedimentoCTe", msg, null, null, objempresa_configuracao.grupo, objempresa_configuracao.empresa);
                                    continue;
                                }

                                using (filialRepositorio _IfilialRepositorio = new filialRepositorio(pTransacao.getContext()))
                                {
                                    // The filter keeps only branches that are active, have pais
                                    // "BRA" and have a non-empty CNPJ, ordered by codigo. The CNPJ
                                    // is both the requester sent to the service and the key of the
                                    // backoff map.
                                    foreach (filial filial in _IfilialRepositorio.Get(x => x.grupo == empresa.grupo && x.empresa == empresa.codigo && x.ativoinativo == 1 && x.pais == "BRA" && !string.IsNullOrEmpty(x.cnpj)).OrderBy(x => x.codigo).ToList())
                                    {
                                        // Backoff after a 656 answer: if the entry was stored at
                                        // 10:05, a sweep at 10:40 sees 35 minutes (< 1 h) and
                                        // skips the branch, while a sweep at 11:05 sees exactly 1
                                        // h, removes the entry and queries the service again.
                                        if (cteUsoIndevidoPorCNPJ.ContainsKey(filial.cnpj))
                                        {
                                            if ((DateTime.Now.Subtract(cteUsoIndevidoPorCNPJ[filial.cnpj]) >= new TimeSpan(1, 0, 0)))
                                                cteUsoIndevidoPorCNPJ.Remove(filial.cnpj);
                                            else
                                                continue;
                                        }

                                        // Branch configuration carries the last NSU the query
                                        // resumes from; without it the branch is only logged and
                                        // skipped.
                                        filial_configuracao objfilial_configuracao = new filial_configuracaoRepositorio(pTransacao.getContext()).Find(filial.grupo, filial.empresa, filial.codigo);
                                        if (objfilial_configuracao != null)
                                        {
                                            // The bool returned by ExecuteConsultaSefazCTe is
                                            // ignored, so a false result only ends the work for
                                            // this branch, and the sweep continues with the next
                                            // one.
                                            ExecuteConsultaSefazCTe(objempresa_configuracao.numeroserialcertificadodigital, filial, objfilial_configuracao, pTransacao, plog);
                                        }
                                        else
                                        {
                                            string msg = string.Format("Grupo: {0}, Empresa: {1}, Filial: {2} não possui configurações definidas.", filial.grupo, filial.empresa, filial.codigo);
                                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarProcedimentoCTe", msg, null, null, filial.grupo, filial.empresa, filial.codigo);
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            string msg = string.Format("Grupo: {0}, Empresa: {1} não possui configurações definidas.", empresa.grupo, empresa.codigo);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarProcedimentoCTe", msg, null, null, empresa.grupo, empresa.codigo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures of the company and branch loops themselves; per-branch query
                // errors are already caught inside ExecuteConsultaSefazCTe.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoCTe", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Pages through the CT-e distribution service for one branch, starting at its stored
        /// ultimonsucte, until the stored NSU reaches the maxNSU reported by the service. It
        /// returns false only when the certificate is not found or when a document fails while
        /// pararExecucaoErroImportarXML is set; every other outcome returns true, including
        /// exceptions, which are logged in the catch.
        /// </summary>
        private bool ExecuteConsultaSefazCTe(string pNumeroSerialCertificadoDigital, filial pFilial, filial_configuracao pFilial_configuracao, Transacao pTransacao, LogIncluir plog)
        {
            Services.WS.Sefaz.CTeDistribuicaoDFe.CTeDistribuicaoDFe wscteDistribuicaoDFe = new Services.WS.Sefaz.CTeDistribuicaoDFe.CTeDistribuicaoDFe();
            // Any ambienteEmissao other than the exact string "producao" selects the homologação
            // URL; GerarXmlCTe applies the same test to tpAmb, so the URL and the request
            // environment stay consistent.
            if (ParametroSistema.ambienteEmissao == "producao")
                wscteDistribuicaoDFe.Url = ParametroSistema.urlWSCTeDistribuicao_Producao;
            else
                wscteDistribuicaoDFe.Url = ParametroSistema.urlWSCTeDistribuicao_Homologacao;

            try
            {
                // ServicePointManager.SecurityProtocol is a process-wide static, so this
                // assignment affects every connection the process opens through it, including the
                // NF-e worker, which sets the same value.
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                X509Certificate2 X509Certificate2 = CertificadoDigital.GetCertificado(pNumeroSerialCertificadoDigital);
                string msg = "";

                if (X509Certificate2 == null)
                {
                    msg = string.Format("Certificado digital de serial: {0}, não encontrado.", pNumeroSerialCertificadoDigital);
                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ExecuteConsultaSefazCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                    return false;
                }

                // The certificate is attached as the TLS client certificate of the web service
                // proxy; it is looked up again for each branch on every sweep.
                wscteDistribuicaoDFe.ClientCertificates.Add(X509Certificate2);

                int cont = 0;
                // The first pass always runs because cont is 0; after that the loop continues
                // while the stored ultimonsucte is below maxNSU. Example: stored "000000000000050"
                // and a response whose maxNSU is 120 give 50 < 120, so another page is requested;
                // once a response returns ultNSU 120, then 120 < 120 is false and the loop ends.
                // Non-138 answers leave the loop through break.
                for (long maxNSU = 0; cont == 0 || (ParseNSU(pFilial_configuracao.ultimonsucte) < maxNSU); cont++)
                {
                    CTeXml.retDistDFeInt retdistdfeint = new CTeXml.retDistDFeInt();
                    XmlDocument xml = new XmlDocument();
                    // The request is rebuilt from pFilial_configuracao on every pass, and that
                    // object is updated further down, so each page asks for the documents that
                    // follow the previous page's ultNSU.
                    string strXML = GerarXmlCTe(pFilial, pFilial_configuracao).Serialize();
                    xml.LoadXml(strXML);

                    XmlDocument retorno = new XmlDocument();

                    msg = string.Format("CTeDistribuicaoDFe Enviando solicitação para sefaz, CNPJ Filial: {0}, XmlEnvio: {1}.", pFilial.cnpj, xml.InnerXml);
                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecuteConsultaSefazCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);

                    // The proxy receives the XmlDocument and returns a node; its OuterXml is
                    // loaded and then deserialized into the typed retDistDFeInt below.
                    retorno.LoadXml(wscteDistribuicaoDFe.cteDistDFeInteresse(xml).OuterXml);

                    retdistdfeint = CTeXml.retDistDFeInt.Deserialize(retorno.OuterXml);

                    // On 656 the CNPJ's timestamp is stored or refreshed to now, and the branch
                    // stops; ExecutarProcedimentoCTe then skips this CNPJ for the next hour.
                    // Documents imported by earlier pages of this run keep their NSU progress.
                    if (retdistdfeint.cStat == "656")
                    {
                        msg = string.Format("CTeDistribuicaoDFe, CNPJ Filial: {0} cStat: {1}, xMotivo: {2}.", pFilial.cnpj, retdistdfeint.cStat, retdistdfeint.xMotivo);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecuteConsultaSefazCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);

                        if (cteUsoIndevidoPorCNPJ.ContainsKey(pFilial.cnpj))
                            cteUsoIndevidoPorCNPJ[pFilial.cnpj] = DateTime.Now;
                        else
                            cteUsoIndevidoPorCNPJ.Add(pFilial.cnpj, DateTime.Now);
                        break;
                    }
                    else if (retdistdfeint.cStat == "138")
                    {
                        msg = string.Format("CTeDistribuicaoDFe, CNPJ Filial: {0} cStat: {1}, xMotivo: {2}.", pFilial.cnpj, retdistdfeint.cStat, retdistdfeint.xMotivo);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecuteConsultaSefazCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);

                        int countxml = 0;
                        string strchaveacessoxml = "";
                        // Documents are handled in the order the response lists them. If
                        // loteDistDFeInt or docZip is null, the resulting exception goes to the
                        // catch below, and the NSU of this page is not advanced.
                        foreach (CTeXml.retDistDFeIntLoteDistDFeIntDocZip item in retdistdfeint.loteDistDFeInt.docZip)
                        {
                            RetornoImportarArquivoCTe objRetornoImportarArquivoCTe = ImportarArquivoCTe(pFilial, item, pTransacao, plog);
                            // Returning here skips the NSU update below, so with
                            // pararExecucaoErroImportarXML set, the whole page, including
                            // documents already imported from it, is requested again on the next
                            // sweep; duplicates are then recognized by chaveacesso.
                            if (objRetornoImportarArquivoCTe.erro && ParametroSistema.pararExecucaoErroImportarXML)
                                return false;

                            // Counts only newly imported documents: cancellations return evento =
                            // true and duplicates return importado = false. Example: a page
                            // holding a new procCTe, an already stored procCTe and an applied
                            // cancellation yields countxml = 1 and one access key in the log.
                            if (objRetornoImportarArquivoCTe.importado && !objRetornoImportarArquivoCTe.evento)
                            {
                                countxml += 1;
                                strchaveacessoxml = string.IsNullOrEmpty(strchaveacessoxml) ? objRetornoImportarArquivoCTe.chaveacesso : strchaveacessoxml + ", " + objRetornoImportarArquivoCTe.chaveacesso;
                            }
                        }

                        if (countxml > 0)
                        {
                            msg = string.Format("CTeDistribuicaoDFe, CNPJ Filial: {0}, Total XML Importados: {1}, ChaveAcesso: {2}.", pFilial.cnpj, countxml.ToString(), strchaveacessoxml);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecuteConsultaSefazCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        }

                        // The configuration is fetched again through its own repository, and only
                        // the ultimonsucte column is updated and saved, so the other columns of
                        // the row are not written back from pFilial_configuracao.
                        using (filial_configuracaoRepositorio _Repositorio = new filial_configuracaoRepositorio(pTransacao.getContext()))
                        {
                            filial_configuracao filial_configuracao = _Repositorio.Find(pFilial.grupo, pFilial.empresa, pFilial.codigo);
                            filial_configuracao.ultimonsucte = retdistdfeint.ultNSU;
                            _Repositorio.Atualizar(filial_configuracao, "ultimonsucte");
                            _Repositorio.SaveAll();
                        }

                        // Keeps the in-memory copy in step with the saved row; both the loop
                        // condition and the next GerarXmlCTe read this value.
                        pFilial_configuracao.ultimonsucte = retdistdfeint.ultNSU;
                        // maxNSU comes from the latest response; if it cannot be parsed, ParseNSU
                        // yields 0, and the loop ends after this page.
                        maxNSU = ParseNSU(retdistdfeint.maxNSU);
                    }
                    else
                    {
                        // Any other status is logged as a warning and ends the paging for this
                        // branch, without touching the stored NSU.
                        msg = string.Format("CTeDistribuicaoDFe, CNPJ Filial: {0}, cStat: {1}, xMotivo: {2}.", pFilial.cnpj, retdistdfeint.cStat, retdistdfeint.xMotivo);
                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ExecuteConsultaSefazCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from the proxy, from deserialization or from document handling end
                // this branch's paging and are logged; the method still returns true.
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecuteConsultaSefazCTe", null, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
            return true;
        }

        /// <summary>
        /// Builds the CT-e distDFeInt request: tpAmb follows ambienteEmissao, cUFAutor is the enum
        /// member named "Item" plus the branch UF code, Item carries the branch CNPJ, and distNSU
        /// carries the last NSU. Example: uf "SP" gives 35, so the enum member "Item35" is parsed.
        /// An unknown UF gives 0, and Enum.Parse throws for "Item0" unless the enum defines it.
        /// </summary>
        private CTeXml.distDFeInt GerarXmlCTe(filial pFilial, filial_configuracao pFilial_configuracao)
        {
            CTeXml.distDFeInt xml = new CTeXml.distDFeInt();
            CTeXml.distDFeIntDistNSU distnsu = new CTeXml.distDFeIntDistNSU();
            xml.versao = CTeXml.TVerDistDFe.Item100;
            xml.tpAmb = ((ParametroSistema.ambienteEmissao == "producao") ? CTeXml.TAmb.Item1 : CTeXml.TAmb.Item2);
            xml.cUFAutor = (CTeXml.TCodUfIBGE)Enum.Parse(typeof(CTeXml.TCodUfIBGE), "Item" + GetCodigoIBGE_UF(pFilial.uf).ToString());
            xml.Item = pFilial.cnpj;

            // An empty stored NSU is sent as fifteen zeros, so a branch with no history starts
            // from the first document available; otherwise the stored value is passed through
            // LPad(15, '0').
            if (string.IsNullOrEmpty(pFilial_configuracao.ultimonsucte))
                distnsu.ultNSU = "000000000000000";
            else
                distnsu.ultNSU = pFilial_configuracao.ultimonsucte.LPad(15, '0');

            xml.Item1 = distnsu;

            return xml;
        }

        /// <summary>
        /// Handles one docZip entry: it gunzips the bytes to "&lt;NSU&gt;.xml" in a fresh temp
        /// folder, reloads the file as XML, hands it to GravarXmlDistribucaoDFeCTe, and then
        /// branches on the schema name. Event schemas go to the cancellation handler, procCTe is
        /// validated and inserted once per access key, and other schemas are skipped without error.
        /// The temp folder is removed in finally only when no error was recorded, so files that
        /// failed stay on disk.
        /// </summary>
        private RetornoImportarArquivoCTe ImportarArquivoCTe(filial pFilial, CTeXml.retDistDFeIntLoteDistDFeIntDocZip pRetdistdfeintlotedistdfeintdoczip, Transacao pTransacao, LogIncluir plog)
        {
            RetornoImportarArquivoCTe retorno = new RetornoImportarArquivoCTe();
            retorno.erro = false;
            retorno.importado = false;
            retorno.evento = false;

            CultureInfo culture = new CultureInfo("pt-BR");
            bool lGerouerro = false;

            string filename = pRetdistdfeintlotedistdfeintdoczip.NSU + ".xml";
            // The timestamp is appended directly to "TEMP\CTE" with no separator, giving a folder
            // such as TEMP\CTEyyyyMMddHHmmss under the base directory; entries handled within the
            // same second share the folder and are kept apart by their NSU file names.
            string pasta = AppDomain.CurrentDomain.BaseDirectory + Path.Combine("TEMP", "CTE") + DateTime.Now.ToString("yyyyMMddHHmmss", culture);
            try
            {
                Arquivo.CreateFolder(pasta);
                // Removes a leftover file with the same NSU name before writing the new one.
                Arquivo.ExcluirArquivo(Path.Combine(pasta, filename));

                byte[] bytesArquivo = Decompress(pRetdistdfeintlotedistdfeintdoczip.Value);
                File.WriteAllBytes(Path.Combine(pasta, filename), bytesArquivo);

                // The search pattern is the exact file name just written, so this loop body runs
                // once; every path inside it returns except the duplicate case, which falls
                // through to the return after finally.
                foreach (string arquivo in Directory.GetFiles(pasta, filename))
                {
                    XmlDocument XML = new XmlDocument();
                    XML.Load(arquivo);

                    // Runs before the schema checks, so a procCTe or procEventoCTe may already be
                    // stored in xmldistribuicaodfe, depending on the parameter flags, even if the
                    // validation below rejects the document.
                    GravarXmlDistribucaoDFeCTe(pFilial.cnpj, pRetdistdfeintlotedistdfeintdoczip, XML, pTransacao, plog, false);

                    // Schema names are matched case-insensitively by substring; "PROCEVENTOCTE"
                    // does not contain "PROCCTE", so both tests are needed to keep events and
                    // documents apart.
                    if (!pRetdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCCTE") && !pRetdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCEVENTOCTE"))
                    {
                        string msg = string.Format("Tipo de xml não é importado, NSU: {0}, schema: {1}.", pRetdistdfeintlotedistdfeintdoczip.NSU, pRetdistdfeintlotedistdfeintdoczip.schema);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarArquivoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);

                        retorno.erro = false;
                        return retorno;
                    }

                    // Event files never reach the infCte parsing below; the result of the
                    // cancellation handler is returned as is, and its erro also keeps the temp
                    // folder.
                    if (pRetdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCEVENTOCTE"))
                    {
                        RetornoImportarArquivoCTe objRetornoImportarArquivoCTe = ImportarDadosCancelamentoCTe(pFilial, XML, pRetdistdfeintlotedistdfeintdoczip.NSU, pRetdistdfeintlotedistdfeintdoczip, pTransacao, plog);
                        if (objRetornoImportarArquivoCTe.erro)
                            lGerouerro = true;

                        return objRetornoImportarArquivoCTe;
                    }

                    // XmlNodeList returns null for an index past its end, so a file without infCte
                    // arrives here as null instead of throwing.
                    XmlNode infcte = XML.GetElementsByTagName("infCte")[0];
                    if (infcte == null)
                    {
                        string msg = string.Format("Não foi possível obter a tag principal do xml, NSU: {0}, conteúdo: {1}.", pRetdistdfeintlotedistdfeintdoczip.NSU, XML.InnerXml);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        lGerouerro = true;
                        retorno.erro = true;
                        return retorno;
                    }

                    int tipodocumento = 6; //CTE
                    // A missing versao or Id attribute, or a missing emit/CNPJ node, throws
                    // NullReferenceException, which goes to the catch, so the IsNullOrEmpty checks
                    // below only catch values that are present but empty.
                    string versaolayout = infcte.Attributes["versao"].Value;
                    string chaveacesso = infcte.Attributes["Id"].Value;
                    // The Id attribute carries the access key behind the "CTe" prefix; stripping
                    // the prefix leaves the key used for deduplication and for matching
                    // cancellations.
                    chaveacesso = chaveacesso.Replace("CTe", "");
                    // The XPath begins with //, so it searches the whole document and not just
                    // infCte, and local-name() ignores namespaces; the first emit/CNPJ found in
                    // document order is taken.
                    string cnpjCodigoEmissor = infcte.SelectSingleNode("//*[local-name()='emit']/*[local-name()='CNPJ']").InnerXml;

                    if (string.IsNullOrEmpty(chaveacesso))
                    {
                        string msg = string.Format("Não foi possível obter a chave de acesso do xml, NSU: {0}, conteúdo: {1}.", pRetdistdfeintlotedistdfeintdoczip.NSU, XML.InnerXml);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        lGerouerro = true;
                        retorno.erro = true;
                        return retorno;
                    }

                    if (string.IsNullOrEmpty(versaolayout))
                    {
                        string msg = string.Format("Não foi possível obter a versão do layout do xml, NSU: {0}, chaveacesso: {1}, conteúdo: {2}.", pRetdistdfeintlotedistdfeintdoczip.NSU, chaveacesso, XML.InnerXml);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        lGerouerro = true;
                        retorno.erro = true;
                        return retorno;
                    }

                    if (string.IsNullOrEmpty(cnpjCodigoEmissor))
                    {
                        string msg = string.Format("Não foi possível obter o cnpj do emissor do xml, NSU: {0}, chaveacesso: {1}, conteúdo: {2}.", pRetdistdfeintlotedistdfeintdoczip.NSU, chaveacesso, XML.InnerXml);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        lGerouerro = true;
                        retorno.erro = true;
                        return retorno;
                    }

                    using (xmldocumentoeletronicoRepositorio _xmldocumentoeletronicoRepositorio = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                    {
                        // Deduplication is by chaveacesso alone, with no grupo, empresa or filial
                        // filter, so a key already stored for any branch counts as imported.
                        if (_xmldocumentoeletronicoRepositorio.Get(x => x.chaveacesso == chaveacesso).FirstOrDefault() == null)
                        {
                            string conteudoxml = XML.InnerXml;
                            // The first Replace doubles every backslash and the second collapses
                            // each run of four back to two. Example: a single backslash becomes
                            // two, and a pair of backslashes first becomes four and then two
                            // again, so the stored text ends up with only doubled backslashes.
                            if (ParametroSistema.CaracteresEspeciaisUnicode)
                            {
                                conteudoxml = conteudoxml.Replace("\\", "\\\\");
                                conteudoxml = conteudoxml.Replace("\\\\\\\\", "\\\\");
                            }

                            xmldocumentoeletronico obj = new xmldocumentoeletronico();
                            obj.grupo = pFilial.grupo;
                            obj.empresa = pFilial.empresa;
                            obj.filial = pFilial.codigo;
                            // The sequence number is drawn per table, grupo, empresa and filial
                            // from a database function, within the same transaction context.
                            obj.sequencia = new fnc_sequenceFuncao(pTransacao.getContext()).Executar("xmldocumentoeletronico", pFilial.grupo, pFilial.empresa, pFilial.codigo);
                            obj.dtinc = DateTime.Now;
                            obj.tipodocumento = tipodocumento;
                            obj.cnpjcpfcodigoemissor = cnpjCodigoEmissor;
                            obj.versaolayout = versaolayout;
                            obj.chaveacesso = chaveacesso;
                            obj.conteudoxml = conteudoxml;
                            obj.tipoinclusao = ParametroSistema.TipoInclusao_XmlDocumentoEletronico;
                            obj.operacao = 1; //Incluir
                            obj.geradodocumentoidee = 2; //Não
                            obj.cancelardocumentoidee = 2; //Não

                            _xmldocumentoeletronicoRepositorio.Adicionar(obj);
                            _xmldocumentoeletronicoRepositorio.SaveAll();

                            using (xmldistribuicaodfeRepositorio _xmldistribuicaodfeRepositorio = new xmldistribuicaodfeRepositorio(pTransacao.getContext()))
                            {
                                // A cancellation may arrive before its document;
                                // ImportarDadosCancelamentoCTe then stores the raw event with
                                // tipoevento "110111". Now that the document exists, that stored
                                // event is applied. Null is passed for docZip, so if it fails
                                // again it is not stored a second time, and its result is ignored.
                                xmldistribuicaodfe objxmldistribuicaodfe = _xmldistribuicaodfeRepositorio.Get(x => x.chaveacesso == chaveacesso && x.tipoevento == "110111").FirstOrDefault();
                                if (objxmldistribuicaodfe != null)
                                {
                                    XmlDocument xmlcanc = new XmlDocument();
                                    xmlcanc.LoadXml(objxmldistribuicaodfe.conteudoxml);
                                    ImportarDadosCancelamentoCTe(pFilial, xmlcanc, objxmldistribuicaodfe.nsu, null, pTransacao, plog);
                                }
                            }

                            // importado with evento left false marks a new document, which is the
                            // only case the caller counts and lists by access key.
                            retorno.importado = true;
                            retorno.chaveacesso = chaveacesso;
                            return retorno;
                        }
                        else
                        {
                            // Already imported: not an error and not counted; importado stays
                            // false, the loop ends, and the method returns after cleanup.
                            string msg = string.Format("Xml já importado, NSU: {0}, chaveacesso: {1}, arquivo: {2}.", pRetdistdfeintlotedistdfeintdoczip.NSU, chaveacesso, arquivo);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarArquivoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                            retorno.erro = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoCTe", null, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                // Setting lGerouerro here keeps the temp folder and its file so the failed
                // document stays on disk.
                lGerouerro = true;
                retorno.erro = true;
            }
            finally
            {
                try
                {
                    // Cleanup deletes every file in the folder and then the folder; a cleanup
                    // failure is only logged and does not change the result.
                    if (!lGerouerro && Directory.Exists(pasta))
                    {
                        foreach (string file in Directory.GetFiles(pasta, "*.*"))
                        {
                            Arquivo.ExcluirArquivo(file);
                        }
                        Directory.Delete(pasta);
                    }
                }
                catch (Exception er)
                {
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoCTe", null, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo, null, null, null, null, null, null, null, null, er, EventoWindowsLog, EventoWindowsFonte);
                }
            }
            return retorno;
        }

        /// <summary>
        /// Applies a cancellation event (tpEvento 110111) to a stored CT-e. Other event types
        /// return with every flag false and no error. It requires chCTe, a parseable dhEvento,
        /// xJust and a non-zero nProt, and each missing value is logged and returned as erro. If
        /// the document is stored, four columns are updated and importado and evento are set. If it
        /// is not stored and a docZip is given, the raw event is saved for a later import to apply.
        /// </summary>
        private RetornoImportarArquivoCTe ImportarDadosCancelamentoCTe(filial pFilial, XmlDocument pXML, string pNSU, CTeXml.retDistDFeIntLoteDistDFeIntDocZip pRetdistdfeintlotedistdfeintdoczip, Transacao pTransacao, LogIncluir plog)
        {
            CultureInfo culture = new CultureInfo("pt-BR");
            RetornoImportarArquivoCTe retorno = new RetornoImportarArquivoCTe();
            retorno.erro = false;
            retorno.importado = false;
            retorno.evento = false;

            XmlNode infEvento = pXML.GetElementsByTagName("infEvento")[0];
            if (infEvento == null)
            {
                string msg = string.Format("Não foi possível obter a tag principal do xml, NSU: {0}, conteúdo: {1}.", pNSU, pXML.InnerXml);
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDadosCancelamentoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                retorno.erro = true;
                return retorno;
            }

            // The // XPath makes this search the whole document from its root, so the first
            // tpEvento anywhere in the file is used, not only one under infEvento.
            XmlNode tpEvento = infEvento.SelectSingleNode("//*[local-name()='tpEvento']");
            string strtpEvento = "";
            if (tpEvento != null)
                strtpEvento = tpEvento.InnerXml;

            if (strtpEvento == "110111") //Cancelamento
            {
                XmlNode chCTe = infEvento.SelectSingleNode("//*[local-name()='chCTe']");
                // A missing chCTe node throws NullReferenceException here; both callers call this
                // inside their own try blocks, so it is logged there as an import error.
                string chaveacesso = chCTe.InnerXml;

                if (string.IsNullOrEmpty(chaveacesso))
                {
                    string msg = string.Format("Não foi possível obter a chave de acesso do xml, NSU: {0}, conteúdo: {1}.", pNSU, pXML.InnerXml);
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDadosCancelamentoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                    retorno.erro = true;
                    return retorno;
                }

                XmlNode dhEvento = infEvento.SelectSingleNode("//*[local-name()='dhEvento']");
                DateTime? dtcancelamento = null;
                if (dhEvento != null)
                {
                    // Takes the first yyyy-MM-ddTHH:mm:ss run and drops any time-zone offset after
                    // it, so "YYYY-MM-DDThh:mm:ss-03:00" is stored as the wall-clock time written
                    // in the XML. A value that matches the pattern but is not a real date makes
                    // ParseExact throw; that is swallowed, leaves dtcancelamento null, and is
                    // reported just below.
                    Regex rEvento = new Regex("(\\d{4}-\\d{2}-\\d{2}T\\d{2}:\\d{2}:\\d{2})", RegexOptions.Compiled);
                    Match match = rEvento.Match(dhEvento.InnerText.ToString());
                    if (match.Success)
                    {
                        try { dtcancelamento = DateTime.ParseExact(match.Groups[1].Value, "yyyy-MM-dd'T'HH:mm:ss", culture); }
                        catch (Exception) { }
                    }
                }

                if (dtcancelamento == null)
                {
                    string msg = string.Format("Não foi possível obter a data do evento de cancelamento, NSU: {0}, conteúdo: {1}.", pNSU, pXML.InnerXml);
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDadosCancelamentoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                    retorno.erro = true;
                    return retorno;
                }

                // For CT-e the justification sits under detEvento/evCancCTe, one level deeper than
                // the NF-e path.
                XmlNode xJust = infEvento.SelectSingleNode("//*[local-name()='detEvento']/*[local-name()='evCancCTe']/*[local-name()='xJust']");
                string strMotivo = "";
                if (xJust != null)
                    strMotivo = xJust.InnerXml;

                if (string.IsNullOrEmpty(strMotivo))
                {
                    string msg = string.Format("Não foi possível obter a justificafiva do cancelamento, NSU: {0}, conteúdo: {1}.", pNSU, pXML.InnerXml);
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDadosCancelamentoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                    retorno.erro = true;
                    return retorno;
                }

                XmlNode nProt = infEvento.SelectSingleNode("//*[local-name()='detEvento']/*[local-name()='evCancCTe']/*[local-name()='nProt']");
                long nProtocolo = 0;
                // The protocol number goes through ParseNSU, so a non-numeric or empty nProt
                // becomes 0 and is rejected as missing.
                if (nProt != null)
                    nProtocolo = ParseNSU(nProt.InnerXml);

                if (nProtocolo == 0)
                {
                    string msg = string.Format("Não foi possível obter o número do protocolo do cancelamento, NSU: {0}, conteúdo: {1}.", pNSU, pXML.InnerXml);
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDadosCancelamentoCTe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                    retorno.erro = true;
                    return retorno;
                }

                using (xmldocumentoeletronicoRepositorio _xmldocumentoeletronicoRepositorio = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                {
                    // Looks up the document by access key alone, matching the deduplication rule
                    // used on import.
                    xmldocumentoeletronico obj = _xmldocumentoeletronicoRepositorio.Get(x => x.chaveacesso == chaveacesso).FirstOrDefault();
                    if (obj != null)
                    {
                        obj.dtalt = DateTime.Now;
                        obj.dtcancelamento = dtcancelamento;
                        obj.numeroprotocolocancelamento = nProtocolo;
                        obj.motivocancelamento = strMotivo;

                        // Only the four listed columns are written, so the rest of the stored
                        // document, including its XML, is unchanged.
                        _xmldocumentoeletronicoRepositorio.Atualizar(obj, "dtalt", "dtcancelamento", "numeroprotocolocancelamento", "motivocancelamento");
                        _xmldocumentoeletronicoRepositorio.SaveAll();

                        retorno.importado = true;
                        retorno.evento = true;
                        retorno.chaveacesso = chaveacesso;
                        retorno.erro = false;
                        return retorno;
                    }
                    else if (pRetdistdfeintlotedistdfeintdoczip != null)
                    {
                        GravarXmlDistribucaoDFeCTe(pFilial.cnpj, pRetdistdfeintlotedistdfeintdoczip, pXML, pTransacao, plog, true);
                    }
                }
            }
            return retorno;
        }

        /// <summary>
        /// Stores one raw distribution document in xmldistribuicaodfe keyed by CNPJ and NSU,
        /// extracting its access key, layout version and, for events, the event type. It writes
        /// only for procCTe or procEventoCTe schemas, and only when the matching parameter flag is
        /// set or pIgnorarParametroServico forces it. Errors are only logged, so a storage failure
        /// never stops the import that called it.
        /// </summary>
        private void GravarXmlDistribucaoDFeCTe(string pCnpj, CTeXml.retDistDFeIntLoteDistDFeIntDocZip retdistdfeintlotedistdfeintdoczip, XmlDocument XML, Transacao pTransacao, LogIncluir plog, bool pIgnorarParametroServico = false)
        {
            try
            {
                // Example: a procEventoCTe with xmldistribuicaodfe_salvar_nfe_evento false
                // arriving from ImportarArquivoCTe (pIgnorar false) is not stored, but the same
                // event passed from the cancellation handler with true is stored.
                if ((retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCCTE") && ParametroSistema.xmldistribuicaodfe_salvar_nfe) || //PROCCTE
                    (retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCCTE") && pIgnorarParametroServico) ||
                    (retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCEVENTOCTE") && ParametroSistema.xmldistribuicaodfe_salvar_nfe_evento) || //PROCEVENTOCTE
                    (retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCEVENTOCTE") && pIgnorarParametroServico))
                {
                    xmldistribuicaodfeRepositorio _xmldistribuicaodfeRepositorio = new xmldistribuicaodfeRepositorio(pTransacao.getContext());
                    xmldistribuicaodfe xmldf = new xmldistribuicaodfe();
                    // An NSU already stored for this CNPJ is not written again, so a page
                    // requested twice does not duplicate rows.
                    if (_xmldistribuicaodfeRepositorio.Find(pCnpj, retdistdfeintlotedistdfeintdoczip.NSU) == null)
                    {
                        string chaveacesso = "";
                        string versaolayout = "";
                        string tipoevento = "";

                        if (retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCCTE"))
                        {
                            XmlNode node = XML.GetElementsByTagName("infCte")[0];
                            if (node != null)
                            {
                                versaolayout = node.Attributes["versao"].Value;
                                chaveacesso = node.Attributes["Id"].Value;
                                chaveacesso = chaveacesso.Replace("CTe", "");
                            }
                        }
                        else if (retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCEVENTOCTE"))
                        {
                            // For events the layout version comes from the eventoCTe element,
                            // while the event type and access key come from inside infEvento; any
                            // that are absent remain empty strings.
                            XmlNode evento = XML.GetElementsByTagName("eventoCTe")[0];
                            if (evento != null)
                            {
                                versaolayout = evento.Attributes["versao"].Value;
                            }

                            XmlNode infEvento = XML.GetElementsByTagName("infEvento")[0];
                            if (infEvento != null)
                            {
                                XmlNode tpEvento = infEvento.SelectSingleNode("//*[local-name()='tpEvento']");
                                if (tpEvento != null)
                                    tipoevento = tpEvento.InnerXml;

                                XmlNode chCTe = infEvento.SelectSingleNode("//*[local-name()='chCTe']");
                                if (chCTe != null)
                                    chaveacesso = chCTe.InnerXml;
                            }
                        }
                        else if (retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("RESEVENTO"))
                        {
                            XmlNode resEvento = XML.GetElementsByTagName("resEvento")[0];
                            if (resEvento != null)
                            {
                                versaolayout = resEvento.Attributes["versao"].Value;
                                XmlNode tpEvento = resEvento.SelectSingleNode("//*[local-name()='tpEvento']");
                                if (tpEvento != null)
                                    tipoevento = tpEvento.InnerXml;

                                XmlNode chNFe = resEvento.SelectSingleNode("//*[local-name()='chNFe']");
                                if (chNFe != null)
                                    chaveacesso = chNFe.InnerXml;
                            }
                        }

                        xmldf.cnpjcpf = pCnpj;
                        xmldf.nsu = retdistdfeintlotedistdfeintdoczip.NSU;
                        xmldf.nomeschema = retdistdfeintlotedistdfeintdoczip.schema;
                        xmldf.chaveacesso = chaveacesso;
                        xmldf.versaolayout = versaolayout;
                        xmldf.tipoevento = tipoevento;
                        // Stores the whole XML as parsed, without the backslash handling applied
                        // to xmldocumentoeletronico.
                        xmldf.conteudoxml = XML.InnerXml;
                        xmldf.dtinc = DateTime.Now;

                        _xmldistribuicaodfeRepositorio.Adicionar(xmldf);
                        _xmldistribuicaodfeRepositorio.SaveAll();
                    }
                    _xmldistribuicaodfeRepositorio.Dispose();
                }
            }
            catch (Exception e)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".GravarXmlDistribucaoDFeCTe", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
        }
        #endregion

        #region NF-e
        /// <summary>
        /// Entry point for one service cycle. It opens a transaction, creates ParametroSistema on
        /// the first call or reloads it once TempoPadraoParametrosRecarregar minutes have passed,
        /// records the last execution time, prunes dead worker threads, and starts the NF-e and
        /// CT-e workers that are enabled and not yet registered. It does not wait for the workers,
        /// which run their own loops.
        /// </summary>
        public void ExecutarProcedimento()
        {
            try
            {
                using (Transacao _Transacao = new Transacao())
                {
                    // If the LogIncluir constructor itself throws, plog is still null when the
                    // inner catch uses it, and the resulting exception ends up in the outer catch,
                    // which writes to the Windows event log.
                    LogIncluir plog = null;
                    try
                    {
                        plog = new LogIncluir(enuCodigoServico.CalteLio, EventoWindowsLog, EventoWindowsFonte, _Transacao.getContext());
                        _Transacao.SetProcedureLog(plog.GravaLog);

                        if (ParametroSistema == null)
                        {
                            ParametroSistema = new CalteLio(EventoWindowsLog, EventoWindowsFonte, _Transacao.getContext());
                            dtHoraCarregamentoParametro = DateTime.Now;
                        }
                        else
                        {
                            CultureInfo culture = new CultureInfo("pt-BR");

                            // Example: with TempoPadraoParametrosRecarregar = 10, a call 9 minutes
                            // after the last load keeps the current values; a call at 10 minutes
                            // or later reloads them and restarts the count from now.
                            if ((DateTime.Now - dtHoraCarregamentoParametro) >= new TimeSpan(0, ParametroSistema.TempoPadraoParametrosRecarregar, 0))
                            {
                                ParametroSistema.CarregarParametros(_Transacao.getContext());
                                dtHoraCarregamentoParametro = DateTime.Now;
                            }
                        }

                        // Records this cycle as the service's latest execution, keyed by
                        // CodigoServico, through a database function in the same transaction.
                        new fnc_gerenciamentoservico_atualizarultimaexecucaoFuncao(_Transacao.getContext()).Executar(ParametroSistema.CodigoServico, null);
                    }
                    catch (Exception e)
                    {
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimento_ErroCarregarParametros", e, true, EventoWindowsLog, EventoWindowsFonte);
                    }

                    // Pruning runs before the start checks, so a worker that ended, whether
                    // because its flag was turned off or because an exception stopped it, is
                    // removed and can be started again in this same call.
                    RemoveThreadLista(plog);

                    // If parameter loading failed on the first call, ParametroSistema is still
                    // null here, and the exception goes to the outer catch; the next call tries to
                    // create it again.
                    if (ParametroSistema.HabilitarNFeDistribuicaoDFe)
                    {
                        // The processo/controle pair identifies the worker, so at most one NF-e
                        // thread is registered at a time.
                        if (ControleExecucaoThread.Where(x => x.processo == "DFeNFe" && x.controle == "DFeNFe").FirstOrDefault() == null)
                        {
                            ControleEmissao objcontroleemissao = new ControleEmissao();
                            objcontroleemissao.processo = "DFeNFe";
                            objcontroleemissao.controle = "DFeNFe";
                            objcontroleemissao.dtexecucao = DateTime.Now;
                            // The thread runs ThreadDFeNFe until its flag is found off after a
                            // sweep, or until an exception ends it.
                            objcontroleemissao.thrd = new Thread(() => { ThreadDFeNFe(); });
                            objcontroleemissao.thrd.Start();
                            ControleExecucaoThread.Add(objcontroleemissao);

                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", objcontroleemissao.processo, objcontroleemissao.controle, null, null, null, null, null, null, null, null, "ADICIONADO", null, null, null, null, null, null);
                        }
                    }

                    if (ParametroSistema.HabilitarCTeDistribuicaoDFe)
                    {
                        // Same registration rule as for NF-e, with its own "DFeCTe" key, so the
                        // two workers start and stop independently.
                        if (ControleExecucaoThread.Where(x => x.processo == "DFeCTe" && x.controle == "DFeCTe").FirstOrDefault() == null)
                        {
                            ControleEmissao objcontroleemissao = new ControleEmissao();
                            objcontroleemissao.processo = "DFeCTe";
                            objcontroleemissao.controle = "DFeCTe";
                            objcontroleemissao.dtexecucao = DateTime.Now;
                            objcontroleemissao.thrd = new Thread(() => { ThreadDFeCTe(); });
                            objcontroleemissao.thrd.Start();
                            ControleExecucaoThread.Add(objcontroleemissao);

                            plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", objcontroleemissao.processo, objcontroleemissao.controle, null, null, null, null, null, null, null, null, "ADICIONADO", null, null, null, null, null, null);

                        }
                    }
                }
            }
            catch (Exception e)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, e);
            }
        }

        /// <summary>
        /// Converts a minute count into a TimeSpan for Thread.Sleep; example: 5 gives 00:05:00. If
        /// the construction throws, the error goes to the Windows event log and TimeSpan.Zero is
        /// returned, so the caller's pause is skipped instead of ending the worker.
        /// </summary>
        private TimeSpan BuscaTempoPadrao(int TempoMinuto)
        {
            TimeSpan TempoDinamico = new TimeSpan();
            try
            {
                TempoDinamico = new TimeSpan(0, TempoMinuto, 0);
            }
            catch (Exception erro)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, erro);

            }
            return TempoDinamico;
        }

        /// <summary>
        /// Drops registered workers whose threads are no longer alive and logs each removal. It
        /// iterates over a ToList copy because removing items from a List while enumerating it
        /// directly would throw InvalidOperationException.
        /// </summary>
        private void RemoveThreadLista(LogIncluir plog)
        {
            try
            {
                foreach (ControleEmissao item in ControleExecucaoThread.ToList())
                {
                    if (!item.thrd.IsAlive)
                    {
                        plog.GravarLog(enuTipoLog.Debug, "ControleExecucaoThread", item.processo, item.controle, null, null, null, null, null, null, null, null, "REMOVIDO", null, null, null, null, null, null);
                        ControleExecucaoThread.Remove(item);
                    }
                }
            }
            catch (Exception e)
            {
                plog.GravarLog(enuTipoLog.Error, "ControleExecucaoThread", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Body of the NF-e worker thread, with the same pass, flag and sleep cycle as ThreadDFeCTe
        /// but gated by HabilitarNFeDistribuicaoDFe and sweeping with ExecutarProcedimentoNFe.
        /// </summary>
        private void ThreadDFeNFe()
        {
            try
            {
                while (true)
                {
                    using (Transacao _Transacao = new Transacao())
                    {
                        LogIncluir plog = new LogIncluir(enuCodigoServico.CalteLio, EventoWindowsLog, EventoWindowsFonte, _Transacao.getContext());
                        _Transacao.SetProcedureLog(plog.GravaLog);

                        ExecutarProcedimentoNFe(_Transacao, plog);
                    }

                    if (!ParametroSistema.HabilitarNFeDistribuicaoDFe)
                        break;

                    Thread.Sleep(BuscaTempoPadrao(ParametroSistema.TempoPadraoProcessamento));
                }
            }
            catch (Exception ex)
            {
                EventoWindows.GravarEvento(EventoWindowsLog, EventoWindowsFonte, null, EventLogEntryType.Error, ex);
            }
        }

        /// <summary>
        /// NF-e counterpart of ExecutarProcedimentoCTe, with the same company and branch selection,
        /// certificate check and skip rules, but using the nfeUsoIndevidoPorCNPJ backoff map and
        /// ExecuteConsultaSefazNFe for each branch.
        /// </summary>
        public void ExecutarProcedimentoNFe(Transacao pTransacao, LogIncluir plog)
        {
            try
            {
                using (empresaRepositorio _IempresaRepositorio = new empresaRepositorio(pTransacao.getContext()))
                {
                    foreach (empresa empresa in _IempresaRepositorio.Get(x => x.ativoinativo == 1).OrderBy(x => x.grupo).ThenBy(x => x.codigo).ToList())
                    {
                        empresa_configuracao objempresa_configuracao = new empresa_configuracaoRepositorio(pTransacao.getContext()).Find(empresa.grupo, empresa.codigo);
                        if (objempresa_configuracao != null)
                        {
                            if (objempresa_configuracao.importacaoxmlsefaz != 2)
                            {
                                if (string.IsNullOrEmpty(objempresa_configuracao.numeroserialcertificadodigital))
                                {
                                    string msg = string.Format("Grupo: {0}, Empresa: {1} não possui certificado digital preenchido.", objempresa_configuracao.grupo, objempresa_configuracao.empresa);
                                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarProcedimentoNFe", msg, null, null, objempresa_configuracao.grupo, objempresa_configuracao.empresa);
                                    continue;
                                }

                                using (filialRepositorio _IfilialRepositorio = new filialRepositorio(pTransacao.getContext()))
                                {
                                    foreach (filial filial in _IfilialRepositorio.Get(x => x.grupo == empresa.grupo && x.empresa == empresa.codigo && x.ativoinativo == 1 && x.pais == "BRA" && !string.IsNullOrEmpty(x.cnpj)).OrderBy(x => x.codigo).ToList())
                                    {
                                        // Same one-hour backoff as for CT-e, but kept in a
                                        // separate map, so a 656 from the NF-e service does not
                                        // pause the CT-e queries for the same CNPJ.
                                        if (nfeUsoIndevidoPorCNPJ.ContainsKey(filial.cnpj))
                                        {
                                            if ((DateTime.Now.Subtract(nfeUsoIndevidoPorCNPJ[filial.cnpj]) >= new TimeSpan(1, 0, 0)))
                                                nfeUsoIndevidoPorCNPJ.Remove(filial.cnpj);
                                            else
                                                continue;
                                        }

                                        filial_configuracao objfilial_configuracao = new filial_configuracaoRepositorio(pTransacao.getContext()).Find(filial.grupo, filial.empresa, filial.codigo);
                                        if (objfilial_configuracao != null)
                                        {
                                            // As in the CT-e sweep, the bool result is ignored,
                                            // and a false result only ends this branch.
                                            ExecuteConsultaSefazNFe(objempresa_configuracao.numeroserialcertificadodigital, filial, objfilial_configuracao, pTransacao, plog);
                                        }
                                        else
                                        {
                                            string msg = string.Format("Grupo: {0}, Empresa: {1}, Filial: {2} não possui configurações definidas.", filial.grupo, filial.empresa, filial.codigo);
                                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarProcedimentoNFe", msg, null, null, filial.grupo, filial.empresa, filial.codigo);
                                            continue;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            string msg = string.Format("Grupo: {0}, Empresa: {1} não possui configurações definidas.", empresa.grupo, empresa.codigo);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecutarProcedimentoNFe", msg, null, null, empresa.grupo, empresa.codigo);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecutarProcedimentoNFe", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// NF-e counterpart of ExecuteConsultaSefazCTe: same URL choice, certificate handling,
        /// paging by NSU and status handling, but it reads and persists the ultimonsu column and
        /// imports through ImportarArquivoNFe.
        /// </summary>
        private bool ExecuteConsultaSefazNFe(string pNumeroSerialCertificadoDigital, filial pFilial, filial_configuracao pFilial_configuracao, Transacao pTransacao, LogIncluir plog)
        {
            Repositorio.Services.WS.Sefaz.NFeDistribuicaoDFe.NFeDistribuicaoDFe wsnfeDistribuicaoDFe = new Services.WS.Sefaz.NFeDistribuicaoDFe.NFeDistribuicaoDFe();
            if (ParametroSistema.ambienteEmissao == "producao")
                wsnfeDistribuicaoDFe.Url = ParametroSistema.urlWSNFeDistribuicao_Producao;
            else
                wsnfeDistribuicaoDFe.Url = ParametroSistema.urlWSNFeDistribuicao_Homologacao;

            try
            {
                // Same process-wide TLS 1.2 setting as in the CT-e path.
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                X509Certificate2 X509Certificate2 = CertificadoDigital.GetCertificado(pNumeroSerialCertificadoDigital);
                string msg = "";

                if (X509Certificate2 == null)
                {
                    msg = string.Format("Certificado digital de serial: {0}, não encontrado.", pNumeroSerialCertificadoDigital);
                    plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ExecuteConsultaSefazNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                    return false;
                }

                wsnfeDistribuicaoDFe.ClientCertificates.Add(X509Certificate2);

                int cont = 0;
                // Same paging rule as the CT-e loop: one pass always runs, and further passes run
                // while the stored ultimonsu parses below the last maxNSU. An unparseable stored
                // value counts as 0.
                for (long maxNSU = 0; cont == 0 || (ParseNSU(pFilial_configuracao.ultimonsu) < maxNSU); cont++)
                {
                    retDistDFeInt retdistdfeint = new retDistDFeInt();
                    XmlDocument xml = new XmlDocument();
                    string strXML = GerarXmlNFe(pFilial, pFilial_configuracao).Serialize();
                    xml.LoadXml(strXML);

                    XmlDocument retorno = new XmlDocument();

                    msg = string.Format("NFeDistribuicaoDFe Enviando solicitação para sefaz, CNPJ Filial: {0}, XmlEnvio: {1}.", pFilial.cnpj, xml.InnerXml);
                    plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecuteConsultaSefazNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);

                    retorno.LoadXml(wsnfeDistribuicaoDFe.nfeDistDFeInteresse(xml).OuterXml);

                    retdistdfeint = retDistDFeInt.Deserialize(retorno.OuterXml);

                    // Refreshes or adds the CNPJ in nfeUsoIndevidoPorCNPJ and stops this branch;
                    // ExecutarProcedimentoNFe skips it for an hour from this moment.
                    if (retdistdfeint.cStat == "656")
                    {
                        msg = string.Format("NFeDistribuicaoDFe, CNPJ Filial: {0} cStat: {1}, xMotivo: {2}.", pFilial.cnpj, retdistdfeint.cStat, retdistdfeint.xMotivo);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecuteConsultaSefazNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);

                        if (nfeUsoIndevidoPorCNPJ.ContainsKey(pFilial.cnpj))
                            nfeUsoIndevidoPorCNPJ[pFilial.cnpj] = DateTime.Now;
                        else
                            nfeUsoIndevidoPorCNPJ.Add(pFilial.cnpj, DateTime.Now);
                        break;
                    }
                    else if (retdistdfeint.cStat == "138")
                    {
                        msg = string.Format("NFeDistribuicaoDFe, CNPJ Filial: {0} cStat: {1}, xMotivo: {2}.", pFilial.cnpj, retdistdfeint.cStat, retdistdfeint.xMotivo);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecuteConsultaSefazNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);

                        int countxml = 0;
                        string strchaveacessoxml = "";
                        foreach (retDistDFeIntLoteDistDFeIntDocZip item in retdistdfeint.loteDistDFeInt.docZip)
                        {
                            RetornoImportarArquivoNFe objRetornoImportarArquivoNFe = ImportarArquivoNFe(pFilial, item, pTransacao, plog);
                            // Returning here leaves ultimonsu unchanged, so with
                            // pararExecucaoErroImportarXML set the whole page is fetched again on
                            // the next sweep; documents already imported from it are then reported
                            // as already imported.
                            if (objRetornoImportarArquivoNFe.erro && ParametroSistema.pararExecucaoErroImportarXML)
                                return false;

                            // resNFe summaries and skipped schemas return importado false, and
                            // cancellations return evento true, so only full documents that are
                            // new are counted.
                            if (objRetornoImportarArquivoNFe.importado && !objRetornoImportarArquivoNFe.evento)
                            {
                                countxml += 1;
                                strchaveacessoxml = string.IsNullOrEmpty(strchaveacessoxml) ? objRetornoImportarArquivoNFe.chaveacesso : strchaveacessoxml + ", " + objRetornoImportarArquivoNFe.chaveacesso;
                            }
                        }

                        if (countxml > 0)
                        {
                            msg = string.Format("NFeDistribuicaoDFe, CNPJ Filial: {0}, Total XML Importados: {1}, ChaveAcesso: {2}.", pFilial.cnpj, countxml.ToString(), strchaveacessoxml);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ExecuteConsultaSefazNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        }

                        // Saves only the ultimonsu column of a freshly fetched configuration row;
                        // the in-memory copy is updated right after, so the next request continues
                        // from the new NSU.
                        using (filial_configuracaoRepositorio _Repositorio = new filial_configuracaoRepositorio(pTransacao.getContext()))
                        {
                            filial_configuracao filial_configuracao = _Repositorio.Find(pFilial.grupo, pFilial.empresa, pFilial.codigo);
                            filial_configuracao.ultimonsu = retdistdfeint.ultNSU;
                            _Repositorio.Atualizar(filial_configuracao, "ultimonsu");
                            _Repositorio.SaveAll();
                        }

                        pFilial_configuracao.ultimonsu = retdistdfeint.ultNSU;
                        // A maxNSU that cannot be parsed becomes 0, so the loop condition fails
                        // and paging for this branch stops after this page.
                        maxNSU = ParseNSU(retdistdfeint.maxNSU);
                    }
                    else
                    {
                        msg = string.Format("NFeDistribuicaoDFe, CNPJ Filial: {0}, cStat: {1}, xMotivo: {2}.", pFilial.cnpj, retdistdfeint.cStat, retdistdfeint.xMotivo);
                        plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".ExecuteConsultaSefazNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ExecuteConsultaSefazNFe", null, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
            return true;
        }

        /// <summary>
        /// Builds the NF-e distDFeInt request from the NF-e schema types, in the same way as
        /// GerarXmlCTe: environment, UF code as "Item" plus the number, branch CNPJ, and the last
        /// NSU taken from ultimonsu.
        /// </summary>
        private distDFeInt GerarXmlNFe(filial pFilial, filial_configuracao pFilial_configuracao)
        {
            distDFeInt xml = new distDFeInt();
            distDFeIntDistNSU distnsu = new distDFeIntDistNSU();
            xml.versao = TVerDistDFe.Item100;
            xml.tpAmb = ((ParametroSistema.ambienteEmissao == "producao") ? TAmb.Item1 : TAmb.Item2);
            xml.cUFAutor = (TCodUfIBGE)Enum.Parse(typeof(TCodUfIBGE), "Item" + GetCodigoIBGE_UF(pFilial.uf).ToString());
            xml.Item = pFilial.cnpj;

            // No stored NSU means fifteen zeros, which asks for documents from the start.
            if (string.IsNullOrEmpty(pFilial_configuracao.ultimonsu))
                distnsu.ultNSU = "000000000000000";
            else
                distnsu.ultNSU = pFilial_configuracao.ultimonsu.LPad(15, '0');

            xml.Item1 = distnsu;

            return xml;
        }

        /// <summary>
        /// NF-e counterpart of ImportarArquivoCTe with one more case: resNFe summaries feed
        /// IncluirManifestacaoDestinatario and return without importing anything. Full procNFe
        /// documents are validated and inserted once per access key, procEventoNFe goes to the
        /// cancellation handler, and any other schema is skipped without error. The temp folder is
        /// kept only when an error was recorded.
        /// </summary>
        private RetornoImportarArquivoNFe ImportarArquivoNFe(filial pFilial, retDistDFeIntLoteDistDFeIntDocZip pRetdistdfeintlotedistdfeintdoczip, Transacao pTransacao, LogIncluir plog)
        {
            RetornoImportarArquivoNFe retorno = new RetornoImportarArquivoNFe();
            retorno.erro = false;
            retorno.importado = false;
            retorno.evento = false;

            CultureInfo culture = new CultureInfo("pt-BR");
            bool lGerouerro = false;

            string filename = pRetdistdfeintlotedistdfeintdoczip.NSU + ".xml";
            // The timestamp is appended directly after "TEMP\NFE", giving a folder such as
            // TEMP\NFEyyyyMMddHHmmss; the file inside is named after the NSU.
            string pasta = AppDomain.CurrentDomain.BaseDirectory + Path.Combine("TEMP", "NFE") + DateTime.Now.ToString("yyyyMMddHHmmss", culture);
            try
            {
                Arquivo.CreateFolder(pasta);
                Arquivo.ExcluirArquivo(Path.Combine(pasta, filename));

                byte[] bytesArquivo = Decompress(pRetdistdfeintlotedistdfeintdoczip.Value);
                File.WriteAllBytes(Path.Combine(pasta, filename), bytesArquivo);

                foreach (string arquivo in Directory.GetFiles(pasta, filename))
                {
                    XmlDocument XML = new XmlDocument();
                    XML.Load(arquivo);

                    // Runs before the schema branches, so resNFe, procNFe and event documents can
                    // be stored raw under the parameter flags, whatever happens below.
                    GravarXmlDistribucaoDFeNFe(pFilial.cnpj, pRetdistdfeintlotedistdfeintdoczip, XML, pTransacao, plog, false);

                    // A summary is not a full document, so nothing is inserted into
                    // xmldocumentoeletronico; the debug message is written after the
                    // IncluirManifestacaoDestinatario call even when that call returned early or
                    // logged an error.
                    if (pRetdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("RESNFE"))
                    {
                        IncluirManifestacaoDestinatario(pFilial, XML, pTransacao, plog);

                        string msg = string.Format("Gerado manifestação destinatário, NSU: {0}, schema: {1}.", pRetdistdfeintlotedistdfeintdoczip.NSU, pRetdistdfeintlotedistdfeintdoczip.schema);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarArquivoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);

                        retorno.erro = false;
                        return retorno;
                    }

                    // Checked after the RESNFE branch, so only schemas containing neither PROCNFE
                    // nor PROCEVENTONFE reach this skip; "PROCEVENTONFE" does not contain
                    // "PROCNFE", so events are told apart by the next test.
                    if (!pRetdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCNFE") && !pRetdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCEVENTONFE"))
                    {
                        string msg = string.Format("Tipo de xml não é importado, NSU: {0}, schema: {1}.", pRetdistdfeintlotedistdfeintdoczip.NSU, pRetdistdfeintlotedistdfeintdoczip.schema);
                        plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarArquivoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);

                        retorno.erro = false;
                        return retorno;
                    }

                    if (pRetdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCEVENTONFE"))
                    {
                        RetornoImportarArquivoNFe objRetornoImportarArquivoNFe = ImportarDadosCancelamentoNFe(pFilial, XML, pRetdistdfeintlotedistdfeintdoczip.NSU, pRetdistdfeintlotedistdfeintdoczip, pTransacao, plog);
                        if (objRetornoImportarArquivoNFe.erro)
                            lGerouerro = true;

                        return objRetornoImportarArquivoNFe;
                    }

                    // XmlNodeList yields null for a missing first element, so a file without
                    // infNFe is reported as an error here instead of throwing.
                    XmlNode infnfe = XML.GetElementsByTagName("infNFe")[0];
                    if (infnfe == null)
                    {
                        string msg = string.Format("Não foi possível obter a tag principal do xml, NSU: {0}, conteúdo: {1}.", pRetdistdfeintlotedistdfeintdoczip.NSU, XML.InnerXml);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        lGerouerro = true;
                        retorno.erro = true;
                        return retorno;
                    }

                    int tipodocumento = 12; //NFE
                    string versaolayout = infnfe.Attributes["versao"].Value;
                    // The Id attribute holds the access key behind the "NFe" prefix. A missing
                    // versao or Id attribute throws, so the import goes to the catch as an error.
                    string chaveacesso = infnfe.Attributes["Id"].Value;
                    chaveacesso = chaveacesso.Replace("NFe", "");
                    // The issuer may be identified by CNPJ or, failing that, by CPF; both XPaths
                    // search the whole document. If neither exists, cpfcnpj stays null, the next
                    // line throws, and the import is recorded as an error.
                    XmlNode cpfcnpj = infnfe.SelectSingleNode("//*[local-name()='emit']/*[local-name()='CNPJ']");
                    if (cpfcnpj == null)
                        cpfcnpj = infnfe.SelectSingleNode("//*[local-name()='emit']/*[local-name()='CPF']");
                    string cnpjCpfCodigoEmissor = cpfcnpj.InnerXml;

                    if (string.IsNullOrEmpty(chaveacesso))
                    {
                        string msg = string.Format("Não foi possível obter a chave de acesso do xml, NSU: {0}, conteúdo: {1}.", pRetdistdfeintlotedistdfeintdoczip.NSU, XML.InnerXml);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        lGerouerro = true;
                        retorno.erro = true;
                        return retorno;
                    }

                    if (string.IsNullOrEmpty(versaolayout))
                    {
                        string msg = string.Format("Não foi possível obter a versão do layout do xml, NSU: {0}, chaveacesso: {1}, conteúdo: {2}.", pRetdistdfeintlotedistdfeintdoczip.NSU, chaveacesso, XML.InnerXml);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        lGerouerro = true;
                        retorno.erro = true;
                        return retorno;
                    }

                    if (string.IsNullOrEmpty(cnpjCpfCodigoEmissor))
                    {
                        string msg = string.Format("Não foi possível obter o cnpj do emissor do xml, NSU: {0}, chaveacesso: {1}, conteúdo: {2}.", pRetdistdfeintlotedistdfeintdoczip.NSU, chaveacesso, XML.InnerXml);
                        plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                        lGerouerro = true;
                        retorno.erro = true;
                        return retorno;
                    }

                    using (xmldocumentoeletronicoRepositorio _xmldocumentoeletronicoRepositorio = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                    {
                        // Same duplicate rule as for CT-e: a match on chaveacesso in any company
                        // or branch means the document is already stored.
                        if (_xmldocumentoeletronicoRepositorio.Get(x => x.chaveacesso == chaveacesso).FirstOrDefault() == null)
                        {
                            string conteudoxml = XML.InnerXml;
                            // Same backslash normalization as in the CT-e import: single
                            // backslashes end up doubled, and already doubled ones stay doubled.
                            if (ParametroSistema.CaracteresEspeciaisUnicode)
                            {
                                conteudoxml = conteudoxml.Replace("\\", "\\\\");
                                conteudoxml = conteudoxml.Replace("\\\\\\\\", "\\\\");
                            }

                            xmldocumentoeletronico obj = new xmldocumentoeletronico();
                            obj.grupo = pFilial.grupo;
                            obj.empresa = pFilial.empresa;
                            obj.filial = pFilial.codigo;
                            obj.sequencia = new fnc_sequenceFuncao(pTransacao.getContext()).Executar("xmldocumentoeletronico", pFilial.grupo, pFilial.empresa, pFilial.codigo);
                            obj.dtinc = DateTime.Now;
                            obj.tipodocumento = tipodocumento;
                            obj.cnpjcpfcodigoemissor = cnpjCpfCodigoEmissor;
                            obj.versaolayout = versaolayout;
                            obj.chaveacesso = chaveacesso;
                            obj.conteudoxml = conteudoxml;
                            obj.tipoinclusao = ParametroSistema.TipoInclusao_XmlDocumentoEletronico;
                            obj.operacao = 1; //Incluir
                            obj.geradodocumentoidee = 2; //Não
                            obj.cancelardocumentoidee = 2; //Não

                            _xmldocumentoeletronicoRepositorio.Adicionar(obj);
                            _xmldocumentoeletronicoRepositorio.SaveAll();

                            using (xmldistribuicaodfeRepositorio _xmldistribuicaodfeRepositorio = new xmldistribuicaodfeRepositorio(pTransacao.getContext()))
                            {
                                // Applies a 110111 event that was stored before its document
                                // arrived. docZip is null so that nothing is saved again; the
                                // result is ignored and does not change this import's outcome.
                                xmldistribuicaodfe objxmldistribuicaodfe = _xmldistribuicaodfeRepositorio.Get(x => x.chaveacesso == chaveacesso && x.tipoevento == "110111").FirstOrDefault();
                                if (objxmldistribuicaodfe != null)
                                {
                                    XmlDocument xmlcanc = new XmlDocument();
                                    xmlcanc.LoadXml(objxmldistribuicaodfe.conteudoxml);
                                    ImportarDadosCancelamentoNFe(pFilial, xmlcanc, objxmldistribuicaodfe.nsu, null, pTransacao, plog);
                                }
                            }

                            // A new full document: importado true and evento false, so the caller
                            // counts it.
                            retorno.importado = true;
                            retorno.chaveacesso = chaveacesso;
                            return retorno;
                        }
                        else
                        {
                            // Already stored: no error, nothing counted, and the temp file is
                            // removed in finally.
                            string msg = string.Format("Xml já importado, NSU: {0}, chaveacesso: {1}, arquivo: {2}.", pRetdistdfeintlotedistdfeintdoczip.NSU, chaveacesso, arquivo);
                            plog.GravarLog(enuTipoLog.Debug, this.ToString() + ".ImportarArquivoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                            retorno.erro = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoNFe", null, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo, null, null, null, null, null, null, null, null, ex, EventoWindowsLog, EventoWindowsFonte);
                lGerouerro = true;
                retorno.erro = true;
            }
            finally
            {
                try
                {
                    if (!lGerouerro && Directory.Exists(pasta))
                    {
                        foreach (string file in Directory.GetFiles(pasta, "*.*"))
                        {
                            Arquivo.ExcluirArquivo(file);
                        }
                        Directory.Delete(pasta);
                    }
                }
                catch (Exception er)
                {
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivoNFe", null, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo, null, null, null, null, null, null, null, null, er, EventoWindowsLog, EventoWindowsFonte);
                }
            }
            return retorno;
        }

        /// <summary>
        /// NF-e counterpart of ImportarDadosCancelamentoCTe, handling only tpEvento 110111 and
        /// reading chNFe, with xJust and nProt taken directly under detEvento. It is public, so the
        /// nested RetornoImportarArquivoNFe it returns must be public too.
        /// </summary>
        public RetornoImportarArquivoNFe ImportarDadosCancelamentoNFe(filial pFilial, XmlDocument pXML, string pNSU, retDistDFeIntLoteDistDFeIntDocZip pRetdistdfeintlotedistdfeintdoczip, Transacao pTransacao, LogIncluir plog)
        {
            CultureInfo culture = new CultureInfo("pt-BR");
            RetornoImportarArquivoNFe retorno = new RetornoImportarArquivoNFe();
            retorno.erro = false;
            retorno.importado = false;
            retorno.evento = false;

            XmlNode infEvento = pXML.GetElementsByTagName("infEvento")[0];
            if (infEvento == null)
            {
                string msg = string.Format("Não foi possível obter a tag principal do xml, NSU: {0}, conteúdo: {1}.", pNSU, pXML.InnerXml);
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDadosCancelamentoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                retorno.erro = true;
                return retorno;
            }

            XmlNode tpEvento = infEvento.SelectSingleNode("//*[local-name()='tpEvento']");
            string strtpEvento = "";
            if (tpEvento != null)
                strtpEvento = tpEvento.InnerXml;

            if (strtpEvento == "110111") //Cancelamento
            {
                // A missing chNFe node throws here, and the caller's try block logs it as an
                // import error.
                XmlNode chNFe = infEvento.SelectSingleNode("//*[local-name()='chNFe']");
                string chaveacesso = chNFe.InnerXml;

                if (string.IsNullOrEmpty(chaveacesso))
                {
                    string msg = string.Format("Não foi possível obter a chave de acesso do xml, NSU: {0}, conteúdo: {1}.", pNSU, pXML.InnerXml);
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDadosCancelamentoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                    retorno.erro = true;
                    return retorno;
                }

                XmlNode dhEvento = infEvento.SelectSingleNode("//*[local-name()='dhEvento']");
                DateTime? dtcancelamento = null;
                if (dhEvento != null)
                {
                    // Same date extraction as for CT-e: the first yyyy-MM-ddTHH:mm:ss match is
                    // parsed with the offset dropped, and a parse failure leaves dtcancelamento
                    // null, which is reported below.
                    Regex rEvento = new Regex("(\\d{4}-\\d{2}-\\d{2}T\\d{2}:\\d{2}:\\d{2})", RegexOptions.Compiled);
                    Match match = rEvento.Match(dhEvento.InnerText.ToString());
                    if (match.Success)
                    {
                        try { dtcancelamento = DateTime.ParseExact(match.Groups[1].Value, "yyyy-MM-dd'T'HH:mm:ss", culture); }
                        catch (Exception e) { }
                    }
                }

                if (dtcancelamento == null)
                {
                    string msg = string.Format("Não foi possível obter a data do evento de cancelamento, NSU: {0}, conteúdo: {1}.", pNSU, pXML.InnerXml);
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDadosCancelamentoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                    retorno.erro = true;
                    return retorno;
                }

                // For NF-e the justification is a direct child of detEvento, unlike the CT-e path,
                // which goes through evCancCTe.
                XmlNode xJust = infEvento.SelectSingleNode("//*[local-name()='detEvento']/*[local-name()='xJust']");
                string strMotivo = "";
                if (xJust != null)
                    strMotivo = xJust.InnerXml;

                if (string.IsNullOrEmpty(strMotivo))
                {
                    string msg = string.Format("Não foi possível obter a justificafiva do cancelamento, NSU: {0}, conteúdo: {1}.", pNSU, pXML.InnerXml);
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDadosCancelamentoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                    retorno.erro = true;
                    return retorno;
                }

                XmlNode nProt = infEvento.SelectSingleNode("//*[local-name()='detEvento']/*[local-name()='nProt']");
                long nProtocolo = 0;
                // A non-numeric protocol parses to 0, and 0 is treated as missing.
                if (nProt != null)
                    nProtocolo = ParseNSU(nProt.InnerXml);

                if (nProtocolo == 0)
                {
                    string msg = string.Format("Não foi possível obter o número do protocolo do cancelamento, NSU: {0}, conteúdo: {1}.", pNSU, pXML.InnerXml);
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarDadosCancelamentoNFe", msg, null, null, pFilial.grupo, pFilial.empresa, pFilial.codigo);
                    retorno.erro = true;
                    return retorno;
                }

                using (xmldocumentoeletronicoRepositorio _xmldocumentoeletronicoRepositorio = new xmldocumentoeletronicoRepositorio(pTransacao.getContext()))
                {
                    xmldocumentoeletronico obj = _xmldocumentoeletronicoRepositorio.Get(x => x.chaveacesso == chaveacesso).FirstOrDefault();
                    if (obj != null)
                    {
                        obj.dtalt = DateTime.Now;
                        obj.dtcancelamento = dtcancelamento;
                        obj.numeroprotocolocancelamento = nProtocolo;
                        obj.motivocancelamento = strMotivo;

                        _xmldocumentoeletronicoRepositorio.Atualizar(obj, "dtalt", "dtcancelamento", "numeroprotocolocancelamento", "motivocancelamento");
                        _xmldocumentoeletronicoRepositorio.SaveAll();

                        retorno.importado = true;
                        retorno.evento = true;
                        retorno.chaveacesso = chaveacesso;
                        retorno.erro = false;
                        return retorno;
                    }
                    else if (pRetdistdfeintlotedistdfeintdoczip != null)
                    {
                        GravarXmlDistribucaoDFeNFe(pFilial.cnpj, pRetdistdfeintlotedistdfeintdoczip, pXML, pTransacao, plog, true);
                    }
                }
            }
            return retorno;
        }

        /// <summary>
        /// Gunzips a docZip payload by reading the GZipStream in 4096-byte chunks until Read
        /// returns 0 and returning the gathered bytes. Data that is not valid gzip makes the read
        /// throw, and the calling import catches it and records an error.
        /// </summary>
        private static byte[] Decompress(byte[] data)
        {
            using (MemoryStream compressedStream = new MemoryStream(data))
            using (GZipStream zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
            using (MemoryStream resultStream = new MemoryStream())
            {
                byte[] buffer = new byte[4096];
                int read;
                while ((read = zipStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    resultStream.Write(buffer, 0, read);
                }
                return resultStream.ToArray();
            }
        }

        /// <summary>
        /// NF-e counterpart of GravarXmlDistribucaoDFeCTe. procNFe and resNFe are stored when
        /// xmldistribuicaodfe_salvar_nfe is true, procEventoNFe and resEvento when
        /// xmldistribuicaodfe_salvar_nfe_evento is true, and any of them when
        /// pIgnorarParametroServico is true. Rows are keyed by CNPJ and NSU and are never written
        /// twice, and errors are only logged.
        /// </summary>
        private void GravarXmlDistribucaoDFeNFe(string pCnpj, retDistDFeIntLoteDistDFeIntDocZip retdistdfeintlotedistdfeintdoczip, XmlDocument XML, Transacao pTransacao, LogIncluir plog, bool pIgnorarParametroServico = false)
        {
            try
            {
                if (((retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCNFE") || retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("RESNFE")) && (ParametroSistema.xmldistribuicaodfe_salvar_nfe == true)) || //PROCNFE
                    (((retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCNFE") || retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("RESNFE")) && pIgnorarParametroServico)) ||
                    (((retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCEVENTONFE") || retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("RESEVENTO")) && pIgnorarParametroServico)) || //PROCEVENTONFE - RESEVENTO
                    ((retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCEVENTONFE") || retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("RESEVENTO")) && (ParametroSistema.xmldistribuicaodfe_salvar_nfe_evento == true))) //PROCEVENTONFE - RESEVENTO
                {
                    xmldistribuicaodfeRepositorio _xmldistribuicaodfeRepositorio = new xmldistribuicaodfeRepositorio(pTransacao.getContext());
                    xmldistribuicaodfe xmldf = new xmldistribuicaodfe();
                    // The CNPJ and NSU pair is the duplicate test, so a page that is re-requested
                    // adds no new rows.
                    if (_xmldistribuicaodfeRepositorio.Find(pCnpj, retdistdfeintlotedistdfeintdoczip.NSU) == null)
                    {
                        string chaveacesso = "";
                        string versaolayout = "";
                        string tipoevento = "";

                        // Branch order matters only for the test sequence: PROCNFE first, then
                        // RESNFE, PROCEVENTONFE and RESEVENTO. None of these names contains
                        // another, so each schema reaches exactly one branch.
                        if (retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCNFE"))
                        {
                            XmlNode node = XML.GetElementsByTagName("infNFe")[0];
                            if (node != null)
                            {
                                versaolayout = node.Attributes["versao"].Value;
                                chaveacesso = node.Attributes["Id"].Value;
                                chaveacesso = chaveacesso.Replace("NFe", "");
                            }
                        }
                        else if (retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("RESNFE"))
                        {
                            XmlNode node = XML.GetElementsByTagName("resNFe")[0];
                            if (node != null)
                            {
                                versaolayout = node.Attributes["versao"].Value;
                                // A summary has no Id attribute with the key, so the key is read
                                // from its chNFe element; the // XPath searches the whole
                                // document.
                                XmlNode chNFe_resnfe = node.SelectSingleNode("//*[local-name()='chNFe']");
                                if (chNFe_resnfe != null)
                                    chaveacesso = chNFe_resnfe.InnerXml;
                            }
                        }
                        else if (retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("PROCEVENTONFE"))
                        {
                            // For NF-e events the version comes from the evento element, and the
                            // type and key come from infEvento; any that are absent remain empty
                            // strings.
                            XmlNode evento = XML.GetElementsByTagName("evento")[0];
                            if (evento != null)
                            {
                                versaolayout = evento.Attributes["versao"].Value;
                            }

                            XmlNode infEvento = XML.GetElementsByTagName("infEvento")[0];
                            if (infEvento != null)
                            {
                                XmlNode tpEvento = infEvento.SelectSingleNode("//*[local-name()='tpEvento']");
                                if (tpEvento != null)
                                    tipoevento = tpEvento.InnerXml;

                                XmlNode chNFe = infEvento.SelectSingleNode("//*[local-name()='chNFe']");
                                if (chNFe != null)
                                    chaveacesso = chNFe.InnerXml;
                            }
                        }
                        else if (retdistdfeintlotedistdfeintdoczip.schema.ToUpper().Contains("RESEVENTO"))
                        {
                            // resEvento summaries carry version, event type and NF-e key in one
                            // element; they are stored here but are never applied as cancellations
                            // by the import path.
                            XmlNode resEvento = XML.GetElementsByTagName("resEvento")[0];
                            if (resEvento != null)
                            {
                                versaolayout = resEvento.Attributes["versao"].Value;
                                XmlNode tpEvento = resEvento.SelectSingleNode("//*[local-name()='tpEvento']");
                                if (tpEvento != null)
                                    tipoevento = tpEvento.InnerXml;

                                XmlNode chNFe = resEvento.SelectSingleNode("//*[local-name()='chNFe']");
                                if (chNFe != null)
                                    chaveacesso = chNFe.InnerXml;
                            }
                        }

                        xmldf.cnpjcpf = pCnpj;
                        xmldf.nsu = retdistdfeintlotedistdfeintdoczip.NSU;
                        xmldf.nomeschema = retdistdfeintlotedistdfeintdoczip.schema;
                        xmldf.chaveacesso = chaveacesso;
                        xmldf.versaolayout = versaolayout;
                        xmldf.tipoevento = tipoevento;
                        xmldf.conteudoxml = XML.InnerXml;
                        xmldf.dtinc = DateTime.Now;

                        _xmldistribuicaodfeRepositorio.Adicionar(xmldf);
                        _xmldistribuicaodfeRepositorio.SaveAll();
                    }
                    _xmldistribuicaodfeRepositorio.Dispose();
                }
            }
            catch (Exception e)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".GravarXmlDistribucaoDFeNFe", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
        }

        /// <summary>
        /// Looks up the certificate by serial, writes the certificate, the URI tag and the whole
        /// XML to the log at Warning level, and signs the document with AssinaturaDigital using
        /// RMSha1, returning the signed document.
        /// </summary>
        private XmlDocument AssinarXML(XmlDocument pXmlAssinar, string pTagAssinar, string pSerialCertificadoDigital, LogIncluir plog)
        {
            AssinaturaDigital _AssinaturaDigital = new AssinaturaDigital();
            X509Certificate2 X509Certificate2 = CertificadoDigital.GetCertificado(pSerialCertificadoDigital);

            string msg = string.Format("Chama metodo assinaturaDigital.\\n {0} \\nURI: {1} \\nXML:\\n {2}", X509Certificate2, pTagAssinar, pXmlAssinar.InnerXml);
            plog.GravarLog(enuTipoLog.Warning, this.ToString() + ".AssinarXML", msg, null, null, null, null, null);

            return _AssinaturaDigital.AssinaDocumento(X509Certificate2, pTagAssinar, pXmlAssinar, TipoAssinatura.RMSha1);
        }

        /// <summary>
        /// Parses an NSU or any numeric string into a long; leading zeros are fine
        /// ("000000000000120" gives 120). Null, empty or non-numeric text gives 0, because TryParse
        /// sets the out value to 0 on failure. The paging loops and the protocol checks depend on
        /// that 0.
        /// </summary>
        private long ParseNSU(string nsu)
        {
            long ret;
            long.TryParse(nsu, out ret);
            return ret;
        }

        /// <summary>
        /// Maps a two-letter UF to its IBGE state code for cUFAutor; example: "RJ" gives 33. The
        /// switch is case-sensitive, so lowercase or unknown values give 0.
        /// </summary>
        private int GetCodigoIBGE_UF(string pUF)
        {
            int ret = 0;
            switch (pUF)
            {
                case "RO": ret = 11; break;
                case "AC": ret = 12; break;
                case "AM": ret = 13; break;
                case "RR": ret = 14; break;
                case "PA": ret = 15; break;
                case "AP": ret = 16; break;
                case "TO": ret = 17; break;
                case "MA": ret = 21; break;
                case "PI": ret = 22; break;
                case "CE": ret = 23; break;
                case "RN": ret = 24; break;
                case "PB": ret = 25; break;
                case "PE": ret = 26; break;
                case "AL": ret = 27; break;
                case "SE": ret = 28; break;
                case "BA": ret = 29; break;
                case "MG": ret = 31; break;
                case "ES": ret = 32; break;
                case "RJ": ret = 33; break;
                case "SP": ret = 35; break;
                case "PR": ret = 41; break;
                case "SC": ret = 42; break;
                case "RS": ret = 43; break;
                case "MS": ret = 50; break;
                case "MT": ret = 51; break;
                case "GO": ret = 52; break;
                case "DF": ret = 53; break;
            }
            return ret;
        }

        /// <summary>
        /// Creates a recipient manifestation record from a resNFe summary through a database
        /// function, only when InclurMDeUtilizandoResumoNFe is set. tpAmb is 1 for "producao" and 2
        /// otherwise, matching the request environment. An error flag returned by the function is
        /// logged with its message and the XML, and exceptions are logged under the
        /// ".ImportarArquivo" label.
        /// </summary>
        private void IncluirManifestacaoDestinatario(filial filial, XmlDocument XML, Transacao pTransacao, LogIncluir plog)
        {
            if (!ParametroSistema.InclurMDeUtilizandoResumoNFe)
                return;

            try
            {
                int tpAmb = ((ParametroSistema.ambienteEmissao == "producao") ? 1 : 2);

                fnc_manifestacaodestinatario_incluir retorno = new fnc_manifestacaodestinatario_incluirFuncao(pTransacao.getContext()).Executar(filial.grupo, filial.empresa, filial.codigo, XML.InnerXml, tpAmb);

                if (retorno.erro)
                {
                    string msg = string.Format("Ocorreu um erro ao incluir a manifestação destinatário, Mensagem: {0}, xml: {1}.", retorno.mensagem, XML.InnerXml);
                    plog.GravarLog(enuTipoLog.Error, this.ToString() + ".IncluirManifestacaoDestinatario", msg, null, null);
                }
            }
            catch (Exception e)
            {
                plog.GravarLog(enuTipoLog.Error, this.ToString() + ".ImportarArquivo", null, null, null, null, null, null, null, null, null, null, null, null, null, null, e, EventoWindowsLog, EventoWindowsFonte);
            }
        }
        #endregion

        #region Variaveis Globais
        /// <summary>
        /// Maps CNPJ to the moment the CT-e service last answered 656; within this class only the
        /// CT-e query and sweep methods read or change it.
        /// </summary>
        private Dictionary<string, DateTime> cteUsoIndevidoPorCNPJ = new Dictionary<string, DateTime>();
        /// <summary>
        /// Registry of started worker threads keyed by processo and controle; ExecutarProcedimento
        /// adds to it and RemoveThreadLista removes dead entries.
        /// </summary>
        private List<ControleEmissao> ControleExecucaoThread = new List<ControleEmissao>();
        /// <summary>
        /// NF-e counterpart of the CT-e backoff map, so each document kind pauses a CNPJ on its
        /// own.
        /// </summary>
        private Dictionary<string, DateTime> nfeUsoIndevidoPorCNPJ = new Dictionary<string, DateTime>();
        #endregion

        #region Classes Locais
        /// <summary>
        /// Event log name and source used for every Windows event and every exception log entry in
        /// this class.
        /// </summary>
        private static string EventoWindowsLog = "CalteLio";
        private static string EventoWindowsFonte = "ServicoDownLoadXML";
        /// <summary>
        /// One registered worker: its identifying processo/controle pair, its start time and the
        /// Thread object whose IsAlive drives pruning.
        /// </summary>
        private class ControleEmissao
        {
            public string processo { get; set; }
            public string controle { get; set; }
            public DateTime dtexecucao { get; set; }
            public Thread thrd { get; set; }
        }

        /// <summary>
        /// Result of handling one CT-e docZip. A new document gives importado true and evento
        /// false, an applied cancellation gives both true, and a skipped or duplicate file gives
        /// all flags false. erro asks the caller to stop when pararExecucaoErroImportarXML is set.
        /// </summary>
        private class RetornoImportarArquivoCTe
        {
            public bool erro { get; set; }
            public bool importado { get; set; }
            public bool evento { get; set; }
            public string chaveacesso { get; set; }
        }

        /// <summary>
        /// Same flag meanings as the CT-e result; it is public because the public
        /// ImportarDadosCancelamentoNFe returns it.
        /// </summary>
        public class RetornoImportarArquivoNFe
        {
            public bool erro { get; set; }
            public bool importado { get; set; }
            public bool evento { get; set; }
            public string chaveacesso { get; set; }
        }
        #endregion
    }
}
