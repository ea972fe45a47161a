// Substituto da WebAPI ZENRIVIK ("controleembarque ... Centauro/SubContratado/envDocSub"): POST de XML em
// ZENRIVIK/envDocSub.ashx/Autorizado (CT-e autorizados depois de um NSU), /Cancelado (cancelamentos depois de um NSU),
// /NFe (NF-e de uma chave) e /Upload/CTe (recepção dos CT-e de subcontratação). Serve e guarda arquivos em
// /var/tmp/repositorio-terceiros/zenrivik: autorizados/<NSU>.xml (cteProc; o seguro vem das tags xSeg, nApol e nAver do
// CT-e), cancelados/<NSU>.xml (procEventoCTe), nfe/<chave>.xml, recebidos/<chave>.xml; o token aceito em zenrivik/token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Linq;

namespace Repositorio.Stubs
{
    public class ZENRIVIK : IHttpHandler
    {
        private const string Pasta = "/var/tmp/repositorio-terceiros/zenrivik";
        private static readonly XNamespace Ns = "http://www.controleembarque.com.br";

        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            XDocument pedido = XDocument.Load(context.Request.InputStream);
            XElement controle = pedido.Root.Element(Ns + "Control");
            string token = File.Exists(Path.Combine(Pasta, "token")) ? File.ReadAllText(Path.Combine(Pasta, "token")).Trim() : null;
            XElement resposta;
            if (token == null || (string)pedido.Root.Element(Ns + "Autentic")?.Element(Ns + "xToken") != token)
                resposta = Retorno("retDocSub", "002", "Falha na autenticação.");
            else
                switch (context.Request.PathInfo.Trim('/').ToLowerInvariant())
                {
                    case "autorizado": resposta = Autorizados(Apos("autorizados", (string)controle.Element(Ns + "NSU"))); break;
                    case "cancelado": resposta = Cancelados(Apos("cancelados", (string)controle.Element(Ns + "NSU"))); break;
                    case "nfe": resposta = NFe((string)controle.Element(Ns + "chaveNFe")); break;
                    case "upload/cte": resposta = Upload(controle.Elements(Ns + "grupoDoc")); break;
                    default: context.Response.StatusCode = 404; return;
                }
            context.Response.ContentType = "application/xml";
            context.Response.Write(new XDocument(resposta).ToString(SaveOptions.DisableFormatting));
        }

        private static XElement Retorno(string raiz, string cod, string desc, params object[] conteudo)
        {
            return new XElement(Ns + raiz, new XAttribute("versao", "1.00"), new XElement(Ns + "Control", new XElement(Ns + "Cod", cod), new XElement(Ns + "xDesc", desc)), conteudo);
        }

        /// <summary>Documentos da pasta com NSU maior que o informado, em ordem de NSU (até 50).</summary>
        private static List<KeyValuePair<long, XmlDocument>> Apos(string pasta, string nsu)
        {
            long ultimo = long.TryParse(nsu, out long n) ? n : 0;
            string caminho = Path.Combine(Pasta, pasta);
            return (Directory.Exists(caminho) ? Directory.GetFiles(caminho, "*.xml") : new string[0])
                .Select(a => new { nsu = long.Parse(Path.GetFileNameWithoutExtension(a)), arquivo = a }).Where(a => a.nsu > ultimo).OrderBy(a => a.nsu).Take(50)
                .Select(a => { var xml = new XmlDocument(); xml.Load(a.arquivo); return new KeyValuePair<long, XmlDocument>(a.nsu, xml); }).ToList();
        }

        private static string Tag(XmlDocument xml, string nome)
        {
            return xml.SelectSingleNode("(//*[local-name()='" + nome + "'])[last()]")?.InnerText;
        }

        private static XElement Autorizados(List<KeyValuePair<long, XmlDocument>> documentos)
        {
            var segs = documentos.GroupBy(d => new { xSeg = Tag(d.Value, "xSeg"), nApol = Tag(d.Value, "nApol") }).OrderBy(g => g.Key.xSeg)
                .Select(g => new XElement(Ns + "Seg", new XElement(Ns + "xSeg", g.Key.xSeg), new XElement(Ns + "CNPJSeg", ""), new XElement(Ns + "nApol", g.Key.nApol),
                    g.Select(d => new XElement(Ns + "grupoDoc", new XElement(Ns + "NSU", d.Key), new XElement(Ns + "ProtAver", Tag(d.Value, "nAver")),
                        new XElement(Ns + "xXMLCTe", XElement.Parse(d.Value.DocumentElement.OuterXml))))));
            return Retorno("retDocSub", "001", documentos.Count + " documento(s).", new XElement(Ns + "gZip", segs));
        }

        private static XElement Cancelados(List<KeyValuePair<long, XmlDocument>> eventos)
        {
            return Retorno("retDocSubCanc", "001", eventos.Count + " documento(s).", new XElement(Ns + "gZip", eventos.Select(e => new XElement(Ns + "grupoDoc",
                new XElement(Ns + "CHV_CTE", Tag(e.Value, "chCTe")), new XElement(Ns + "DT_CANC", Tag(e.Value, "dhEvento").Substring(0, 19)),
                new XElement(Ns + "nProt_CANC", Tag(e.Value, "nProt")), new XElement(Ns + "NSU", e.Key)))));
        }

        private static XElement NFe(string chave)
        {
            string arquivo = Path.Combine(Pasta, "nfe", (chave ?? "") + ".xml");
            if (chave == null || !File.Exists(arquivo))
                return Retorno("retDocSubNFe", "003", "NF-e " + chave + " não encontrada.");
            return Retorno("retDocSubNFe", "001", "NF-e encontrada.", new XElement(Ns + "grupoDoc", new XElement(Ns + "xXMLNFe", XElement.Load(arquivo))));
        }

        /// <summary>Guarda cada CT-e recebido: "001" recebido, "041" já recebido antes, "004" sem chave.</summary>
        private static XElement Upload(IEnumerable<XElement> grupos)
        {
            Directory.CreateDirectory(Path.Combine(Pasta, "recebidos"));
            var retornos = grupos.Select(g => g.Element(Ns + "xXMLCTe")?.Elements().FirstOrDefault()).Select(cte =>
            {
                string id = (string)cte?.Descendants().FirstOrDefault(e => e.Name.LocalName == "infCte")?.Attribute("Id");
                string chave = id == null ? null : new string(id.Where(char.IsDigit).ToArray());
                string arquivo = chave == null ? null : Path.Combine(Pasta, "recebidos", chave + ".xml");
                string cod = chave == null ? "004" : File.Exists(arquivo) ? "041" : "001";
                if (cod == "001") cte.Save(arquivo);
                return new XElement(Ns + "RetDoc", new XElement(Ns + "Cod", cod), new XElement(Ns + "Desc", cod == "001" ? "Recebido." : cod == "041" ? "Já recebido." : "CT-e sem chave."),
                    new XElement(Ns + "chDoc", chave));
            }).ToList();
            return Retorno("retrecepDocSub", "001", retornos.Count + " documento(s).", new XElement(Ns + "grupoDoc", retornos));
        }
    }
}
