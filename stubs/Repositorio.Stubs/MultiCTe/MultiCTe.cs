// Substituto dos serviços CT-e e MDF-e (Versao1) da MultiCTe, que devolvem os protocolos e os XMLs dos documentos de um
// CNPJ num período (SOAP, namespace "http://tempuri.org/"). Serve os XMLs de
// /var/tmp/repositorio-terceiros/multicte/<cte|mdfe>/<cnpj>/<aaaa-mm-dd>/<protocolo>.xml (a senha do CNPJ em <cnpj>/senha);
// um XML de evento (procEvento...) é um cancelamento.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Services;
using System.Xml;

namespace Repositorio.Stubs
{
    public enum TipoXML { Emissao, Cancelamento }
    public class RetornoOfArrayOfintuHEDJ7Dj { public bool Status; public string Mensagem; public int[] Objeto; }
    public class RetornoConsultaXML { public TipoXML TipoXML; public string XML; public string Chave; }
    public class RetornoOfArrayOfRetornoConsultaXMLlQrtB7Zh { public bool Status; public string Mensagem; public RetornoConsultaXML[] Objeto; }

    [WebService(Namespace = "http://tempuri.org/")]
    public abstract class MultiCTe : WebService
    {
        protected abstract string Tipo { get; }

        private string PastaCnpj(string cnpj, string senha)
        {
            string pasta = Path.Combine("/var/tmp/repositorio-terceiros/multicte", Tipo, cnpj ?? "");
            string arquivoSenha = Path.Combine(pasta, "senha");
            return File.Exists(arquivoSenha) && File.ReadAllText(arquivoSenha).Trim() == senha ? pasta : null;
        }

        private static string Chave(XmlDocument xml)
        {
            var ch = xml.SelectSingleNode("//*[local-name()='chCTe' or local-name()='chMDFe']");
            if (ch != null) return ch.InnerText;
            var inf = xml.SelectSingleNode("//*[local-name()='infCte' or local-name()='infMDFe']/@Id");
            return inf == null ? null : new string(inf.Value.Where(char.IsDigit).ToArray());
        }

        [WebMethod]
        public RetornoOfArrayOfintuHEDJ7Dj ObterProtocolos(string cnpj, string senha, string dataInicial, string dataFinal, string chaveAcesso)
        {
            string pasta = PastaCnpj(cnpj, senha);
            if (pasta == null) return new RetornoOfArrayOfintuHEDJ7Dj { Status = false, Mensagem = "CNPJ ou senha inválidos." };
            var protocolos = new List<int>();
            var culture = new CultureInfo("pt-BR");
            for (DateTime dia = DateTime.ParseExact(dataInicial, "dd/MM/yyyy", culture); dia <= DateTime.ParseExact(dataFinal, "dd/MM/yyyy", culture); dia = dia.AddDays(1))
            {
                string pastaDia = Path.Combine(pasta, dia.ToString("yyyy-MM-dd"));
                if (!Directory.Exists(pastaDia)) continue;
                foreach (string arquivo in Directory.GetFiles(pastaDia, "*.xml"))
                {
                    var xml = new XmlDocument();
                    xml.Load(arquivo);
                    if (string.IsNullOrEmpty(chaveAcesso) || Chave(xml) == chaveAcesso)
                        protocolos.Add(int.Parse(Path.GetFileNameWithoutExtension(arquivo)));
                }
            }
            return new RetornoOfArrayOfintuHEDJ7Dj { Status = true, Objeto = protocolos.OrderBy(p => p).ToArray() };
        }

        [WebMethod]
        public RetornoOfArrayOfRetornoConsultaXMLlQrtB7Zh ObterXML(string cnpj, string senha, int[] protocolos)
        {
            string pasta = PastaCnpj(cnpj, senha);
            if (pasta == null) return new RetornoOfArrayOfRetornoConsultaXMLlQrtB7Zh { Status = false, Mensagem = "CNPJ ou senha inválidos." };
            var itens = new List<RetornoConsultaXML>();
            foreach (int protocolo in protocolos ?? new int[0])
            {
                string arquivo = Directory.GetFiles(pasta, protocolo + ".xml", SearchOption.AllDirectories).FirstOrDefault();
                if (arquivo == null)
                    return new RetornoOfArrayOfRetornoConsultaXMLlQrtB7Zh { Status = false, Mensagem = "Protocolo " + protocolo + " não encontrado." };
                var xml = new XmlDocument();
                xml.Load(arquivo);
                itens.Add(new RetornoConsultaXML
                {
                    TipoXML = xml.DocumentElement.LocalName.StartsWith("procEvento") ? TipoXML.Cancelamento : TipoXML.Emissao,
                    XML = xml.OuterXml,
                    Chave = Chave(xml)
                });
            }
            return new RetornoOfArrayOfRetornoConsultaXMLlQrtB7Zh { Status = true, Objeto = itens.ToArray() };
        }
    }

    public class MultiCTeCTe : MultiCTe { protected override string Tipo { get { return "cte"; } } }
    public class MultiCTeMDFe : MultiCTe { protected override string Tipo { get { return "mdfe"; } } }
}
