using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace Repositorio.Util
{
    public enum TipoAssinatura
    {
        /// <summary>RSA com SHA-1 (padrão dos documentos fiscais eletrônicos).</summary>
        RMSha1
    }

    public class AssinaturaDigital
    {
        /// <summary>Assina o elemento da tag informada (referência ao seu atributo Id) e coloca a assinatura depois dele, como pedem os leiautes da sefaz.</summary>
        public XmlDocument AssinaDocumento(X509Certificate2 pCertificado, string pTagAssinar, XmlDocument pXml, TipoAssinatura pTipoAssinatura)
        {
            XmlElement elemento = (XmlElement)pXml.GetElementsByTagName(pTagAssinar)[0];

            SignedXml assinatura = new SignedXml(pXml) { SigningKey = pCertificado.PrivateKey };
            assinatura.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA1Url;
            Reference referencia = new Reference("#" + elemento.GetAttribute("Id")) { DigestMethod = SignedXml.XmlDsigSHA1Url };
            referencia.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            referencia.AddTransform(new XmlDsigC14NTransform());
            assinatura.AddReference(referencia);
            KeyInfo keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(pCertificado));
            assinatura.KeyInfo = keyInfo;
            assinatura.ComputeSignature();

            elemento.ParentNode.AppendChild(pXml.ImportNode(assinatura.GetXml(), true));
            return pXml;
        }
    }
}
