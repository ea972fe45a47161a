// Stand-in dos serviços de distribuição de DF-e de interesse do ambiente nacional da sefaz (NFeDistribuicaoDFe e
// CTeDistribuicaoDFe, SOAP 1.2, aqui em HTTP simples, sem certificado de cliente). Os documentos de cada CNPJ ficam em
// /var/tmp/repositorio-sefaz/<nfe|cte>/<CNPJ>/<NSU>.xml; cada consulta (distNSU/ultNSU) recebe os documentos de NSU maior,
// até 50 por lote, compactados com gzip, com o seu schema (do elemento raiz e da versão), cStat 138 e ultNSU/maxNSU, ou 137
// quando não há nada novo. Um arquivo "consumo-indevido" na pasta do CNPJ faz a resposta ser 656.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using System.Xml.Linq;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://www.portalfiscal.inf.br/nfe/wsdl/NFeDistribuicaoDFe")]
    public class NFeDistribuicaoDFe : WebService
    {
        [WebMethod]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/nfe/wsdl/NFeDistribuicaoDFe/nfeDistDFeInteresse", ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode nfeDistDFeInteresse(XmlNode nfeDadosMsg)
        {
            return DistribuicaoDFe.Responder(nfeDadosMsg, "nfe");
        }
    }

    [WebService(Namespace = "http://www.portalfiscal.inf.br/cte/wsdl/CTeDistribuicaoDFe")]
    public class CTeDistribuicaoDFe : WebService
    {
        [WebMethod]
        [SoapDocumentMethod("http://www.portalfiscal.inf.br/cte/wsdl/CTeDistribuicaoDFe/cteDistDFeInteresse", ParameterStyle = SoapParameterStyle.Wrapped)]
        public XmlNode cteDistDFeInteresse(XmlNode cteDadosMsg)
        {
            return DistribuicaoDFe.Responder(cteDadosMsg, "cte");
        }
    }

    public static class DistribuicaoDFe
    {
        public const string Pasta = "/var/tmp/repositorio-sefaz";
        private const int DocumentosPorLote = 50;

        public static XmlNode Responder(XmlNode pDistDFeInt, string pModelo)
        {
            XNamespace ns = "http://www.portalfiscal.inf.br/" + pModelo;
            XElement pedido = XElement.Parse(pDistDFeInt.OuterXml);
            string cnpj = (string)pedido.Element(ns + "CNPJ") ?? (string)pedido.Element(ns + "CPF") ?? "";
            // Only distNSU is read. A consNSU or consChNFe request, which the national service
            // answers with the single document asked for, falls back here to ultNSU 0 and gets the
            // first batch in the folder.
            long ultNSU = long.Parse((string)pedido.Element(ns + "distNSU")?.Element(ns + "ultNSU") ?? "0");
            string pasta = Path.Combine(Pasta, pModelo, cnpj);

            var documentos = (Directory.Exists(pasta) ? Directory.GetFiles(pasta, "*.xml") : new string[0])
                .Select(a => new { arquivo = a, nsu = long.TryParse(Path.GetFileNameWithoutExtension(a), out long n) ? n : -1 })
                .Where(d => d.nsu > 0).OrderBy(d => d.nsu).ToList();
            long maxNSU = documentos.Count > 0 ? documentos.Last().nsu : 0;
            var lote = documentos.Where(d => d.nsu > ultNSU).Take(DocumentosPorLote).ToList();

            string cStat, xMotivo;
            if (File.Exists(Path.Combine(pasta, "consumo-indevido")))
            {
                cStat = "656"; xMotivo = "Rejeição: Consumo Indevido";
                lote.Clear();
            }
            else if (lote.Count == 0)
            {
                cStat = "137"; xMotivo = "Nenhum documento localizado";
            }
            else
            {
                cStat = "138"; xMotivo = "Documento localizado";
                ultNSU = lote.Last().nsu;
            }

            // verAplic is a fixed text in this stub, and tpAmb is copied from the request without
            // the checks on environment or CNPJ that the national service makes.
            XElement retorno = new XElement(ns + "retDistDFeInt", new XAttribute("versao", "1.00"),
                new XElement(ns + "tpAmb", (string)pedido.Element(ns + "tpAmb")),
                new XElement(ns + "verAplic", "Repositorio.Stubs"),
                new XElement(ns + "cStat", cStat),
                new XElement(ns + "xMotivo", xMotivo),
                new XElement(ns + "dhResp", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture)),
                new XElement(ns + "ultNSU", Math.Min(ultNSU, maxNSU).ToString("D15")),
                new XElement(ns + "maxNSU", maxNSU.ToString("D15")));
            if (lote.Count > 0)
                retorno.Add(new XElement(ns + "loteDistDFeInt", lote.Select(d => new XElement(ns + "docZip",
                    new XAttribute("NSU", d.nsu.ToString("D15")), new XAttribute("schema", Schema(d.arquivo)), Compactar(d.arquivo)))));

            XmlDocument resposta = new XmlDocument();
            resposta.LoadXml(retorno.ToString(SaveOptions.DisableFormatting));
            return resposta.DocumentElement;
        }

        /// <summary>Nome do schema do documento: procNFe_v4.00.xsd, resNFe_v1.01.xsd, procEventoNFe_v1.00.xsd, procCTe_v3.00.xsd, ...</summary>
        private static string Schema(string pArquivo)
        {
            XElement raiz = XElement.Load(pArquivo);
            string nome = raiz.Name.LocalName == "nfeProc" ? "procNFe" : raiz.Name.LocalName == "cteProc" ? "procCTe" : raiz.Name.LocalName;
            return nome + "_v" + (string)raiz.Attribute("versao") + ".xsd";
        }

        private static string Compactar(string pArquivo)
        {
            using (MemoryStream saida = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(saida, CompressionMode.Compress))
                {
                    byte[] conteudo = File.ReadAllBytes(pArquivo);
                    gzip.Write(conteudo, 0, conteudo.Length);
                }
                return Convert.ToBase64String(saida.ToArray());
            }
        }
    }
}
