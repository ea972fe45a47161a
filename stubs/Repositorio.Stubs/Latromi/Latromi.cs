// Substituto do relatório web Latromi (GET <url do agendamento>?<parâmetros>&exportNow=<TIPO>): devolve o arquivo exportado,
// "<relatorio>.<tipo>" (Content-Disposition), com uma linha "nome;valor" por parâmetro recebido na URL (além de exportNow).
// 400 sem exportNow, 405 para outro método.
using System;
using System.Linq;
using System.Web;

namespace Repositorio.Stubs
{
    public class Latromi : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            var consulta = context.Request.QueryString;
            if (context.Request.HttpMethod != "GET")
            {
                context.Response.StatusCode = 405;
                return;
            }
            if (string.IsNullOrEmpty(consulta["exportNow"]))
            {
                context.Response.StatusCode = 400;
                context.Response.Write("Parâmetro exportNow não informado.");
                return;
            }
            string nome = (consulta["relatorio"] ?? "relatorio") + "." + consulta["exportNow"].ToLowerInvariant();
            context.Response.ContentType = "application/octet-stream";
            context.Response.AddHeader("Content-Disposition", "attachment; filename=" + nome);
            context.Response.Write(string.Join("\r\n", consulta.AllKeys.Where(k => k != null && k != "exportNow").Select(k => k + ";" + consulta[k])));
        }
    }
}
