// Substituto do serviço de resultados de exames (Medicina e Segurança) do Senior G5, Resultados_3 (SOAP, namespace
// "http://services.senior.com.br"): valida o exame recebido e responde "OK" ou o erro. As fichas (codFic) cadastradas ficam
// em /var/tmp/repositorio-terceiros/senior/fichas (uma por linha); usuário e senha em senior/usuario ("usuario:senha").
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace Repositorio.Stubs
{
    [WebService(Namespace = "http://services.senior.com.br")]
    public class SeniorResultadosExames : WebService
    {
        private const string Pasta = "/var/tmp/repositorio-terceiros/senior";

        public class resultadosExamesResultados3In
        {
            public int numEmp; public string datRes; public int codFic; public int oriExa; public int codExa; public int codAte; public string datSol;
            public int codOem; public string tipOpe; public string sitExa; public string tipExa; public int codPar; public string norAlt;
        }
        public class resultadosExamesResultados3Out { public string erroExecucao; }

        [WebMethod]
        [SoapDocumentMethod("http://services.senior.com.br/Resultados_3")]
        [return: XmlElement("result")]
        public resultadosExamesResultados3Out Resultados_3(string user, string password, int encryption, resultadosExamesResultados3In parameters)
        {
            return new resultadosExamesResultados3Out { erroExecucao = Validar(user, password, parameters) ?? "OK" };
        }

        private static string Validar(string user, string password, resultadosExamesResultados3In p)
        {
            string usuario = Path.Combine(Pasta, "usuario");
            if (!File.Exists(usuario) || File.ReadAllText(usuario).Trim() != user + ":" + password)
                return "Usuário ou senha inválidos.";
            if (p == null || p.numEmp <= 0)
                return "Empresa (numEmp) não informada.";
            string fichas = Path.Combine(Pasta, "fichas");
            if (!File.Exists(fichas) || !File.ReadAllLines(fichas).Any(l => l.Trim() == p.codFic.ToString()))
                return "Ficha " + p.codFic + " não cadastrada.";
            if (!new[] { 2, 3, 4, 5 }.Contains(p.codExa))
                return "Exame " + p.codExa + " não cadastrado.";
            if (!DateTime.TryParseExact(p.datRes, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime resultado) || resultado > DateTime.Today)
                return "Data do resultado (datRes) inválida: " + p.datRes + ".";
            if (p.tipOpe != "I" && p.tipOpe != "A")
                return "Tipo de operação (tipOpe) inválido: " + p.tipOpe + ".";
            return null;
        }
    }
}
