/*
 * Defines the XML envelopes exchanged with the ZENRIVIK web API and the types nested inside them.
 * Request envelopes pair an Autentic block, holding a CNPJ and a token, with a Control block that
 * says what is asked. Response envelopes carry a Control status and either the returned documents
 * or per-document results. Every envelope derives from MensagemZENRIVIK<T>, so building a request
 * means filling properties and calling Serialize, and reading a reply means calling the concrete
 * type's static Deserialize on the response text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Repositorio.Entidades.BrabeVio.ZENRIVIK
{
    /// <summary>
    /// Mensagens XML da WebAPI ZENRIVIK ("Centauro/SubContratado/envDocSub"): consultas de CT-e autorizados e cancelados a partir
    /// de um NSU, consulta de NF-e por chave e recepção dos CT-e de subcontratação.
    /// </summary>
    public abstract class MensagemZENRIVIK<T> where T : MensagemZENRIVIK<T>
    {
        /// <summary>
        /// Serialize and Deserialize both use this as the default namespace, so the root and child
        /// elements are written and matched in it.
        /// </summary>
        public const string Namespace = "http://www.controleembarque.com.br";

        [XmlAttribute]
        public string versao { get; set; }

        public XmlDocument Serialize()
        {
            return Repositorio.Util.Serializacao.Serialize(this, Namespace);
        }

        /// <summary>
        /// The self-referencing constraint lets retDocSub.Deserialize(text) return a retDocSub
        /// directly; null or empty text returns null before reaching the serializer, so callers
        /// must check for null.
        /// </summary>
        public static T Deserialize(string pXml)
        {
            if (string.IsNullOrEmpty(pXml))
                return null;
            // The reader is disposed after the single Deserialize call; malformed XML surfaces as
            // the serializer's exception, not as a null result.
            using (StringReader leitor = new StringReader(pXml))
                return (T)new XmlSerializer(typeof(T), Namespace).Deserialize(leitor);
        }
    }

    public class Autentic
    {
        public string xCNPJ { get; set; }
        public string xToken { get; set; }
    }

    /// <summary>Controle da requisição (tpRet, NSU) e do retorno (Cod "001" = sucesso, xDesc).</summary>
    public class Control
    {
        public int tpRet { get; set; }
        public string NSU { get; set; }
        public string Cod { get; set; }
        public string xDesc { get; set; }
    }

    public class ControlNFe
    {
        public int tpRet { get; set; }
        public string chaveNFe { get; set; }
    }

    public class ControlUpLoadCTe
    {
        /// <summary>
        /// XmlElement on the list writes each item as a repeated grupoDoc element directly under
        /// Control, with no wrapping list element.
        /// </summary>
        [XmlElement("grupoDoc")]
        public List<grupoDoc> grupoDoc { get; set; }
    }

    public class grupoDoc
    {
        public string NSU { get; set; }
        public string ProtAver { get; set; }
        public XmlDocument xXMLCTe { get; set; }
    }

    public class envDocSub : MensagemZENRIVIK<envDocSub>
    {
        public Autentic Autentic { get; set; }
        public Control Control { get; set; }
    }

    public class envDocSubNFe : MensagemZENRIVIK<envDocSubNFe>
    {
        public Autentic Autentic { get; set; }
        /// <summary>
        /// Uses the same Control element name as envDocSub but types it as ControlNFe, so this
        /// request asks by chaveNFe instead of by NSU.
        /// </summary>
        public ControlNFe Control { get; set; }
    }

    public class recepDocSub : MensagemZENRIVIK<recepDocSub>
    {
        public Autentic Autentic { get; set; }
        public ControlUpLoadCTe Control { get; set; }
    }

    /// <summary>CT-e autorizados, agrupados por seguro (Seg).</summary>
    public class retDocSub : MensagemZENRIVIK<retDocSub>
    {
        public Control Control { get; set; }
        /// <summary>
        /// retDocSub and retDocSubCanc both expose a gZip element, but here it nests Seg groups
        /// whose grupoDoc lists hold the CT-e documents.
        /// </summary>
        public gZipSeg gZip { get; set; }
    }

    public class gZipSeg
    {
        [XmlElement("Seg")]
        public List<Seg> Seg { get; set; }
    }

    public class Seg
    {
        public string xSeg { get; set; }
        public string CNPJSeg { get; set; }
        public string nApol { get; set; }
        [XmlElement("grupoDoc")]
        public List<grupoDoc> grupoDoc { get; set; }
    }

    public class retDocSubCanc : MensagemZENRIVIK<retDocSubCanc>
    {
        public Control Control { get; set; }
        public gZipCanc gZip { get; set; }
    }

    public class gZipCanc
    {
        [XmlElement("grupoDoc")]
        public List<grupoDocCanc> grupoDoc { get; set; }
    }

    public class grupoDocCanc
    {
        public string CHV_CTE { get; set; }
        /// <summary>
        /// XmlSerializer reads this as xs:dateTime text; a DT_CANC value in another format makes
        /// Deserialize throw rather than leave the date empty.
        /// </summary>
        public DateTime DT_CANC { get; set; }
        public string nProt_CANC { get; set; }
        public string NSU { get; set; }
    }

    public class retDocSubNFe : MensagemZENRIVIK<retDocSubNFe>
    {
        public Control Control { get; set; }
        public grupoDocNFe grupoDoc { get; set; }
    }

    public class grupoDocNFe
    {
        public XmlDocument xXMLNFe { get; set; }
    }

    public class retrecepDocSub : MensagemZENRIVIK<retrecepDocSub>
    {
        public Control Control { get; set; }
        public grupoDocRet grupoDoc { get; set; }
    }

    public class grupoDocRet
    {
        [XmlElement("RetDoc")]
        public List<RetDoc> RetDoc { get; set; }
    }

    public class RetDoc
    {
        public string Cod { get; set; }
        public string Desc { get; set; }
        public string chDoc { get; set; }
    }

    /// <summary>Tipo de consulta gravado em integracaovblog_retorno.tipoconsulta.</summary>
    public enum TipoConsultaZenrivik { UploadCteOrigem = 1, CanceladosOrigem = 2, DownloadNfesCte = 3, UploadCteSubcontratacao = 4 }

    /// <summary>xmlintegracaovblog.downloadxmlnfe</summary>
    public enum DownloadXmlZenrivik { Pendente = 1, Finalizado = 2 }

    /// <summary>xmlintegracaovblog.enviarctesubcontratacao</summary>
    public enum SubcontratacaoZenrivik { AAguardarRetornoZenrivik = 1, Sucesso = 2 }
}
