// Substituto do web service de um cliente que recebe os arquivos da fila de exportação (tipoenvio 5: exportacaoarquivo.wsurlenvio
// + wsresourseenvio, aqui Exportacao/Recebimento.ashx). Exige autenticação Basic e responde a cada POST/PUT com um JSON
// calculado do que recebeu: recurso, usuário, tipo de conteúdo, parâmetros da URL, tamanho e SHA-1 do corpo.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Repositorio.Stubs
{
    public class Recebimento : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext contexto)
        {
            var pedido = contexto.Request;
            var resposta = contexto.Response;
            string autorizacao = pedido.Headers["Authorization"] ?? "";
            if (pedido.HttpMethod != "POST" && pedido.HttpMethod != "PUT")
            {
                resposta.StatusCode = 405;
                resposta.Write("Método " + pedido.HttpMethod + " não aceito: envie o arquivo por POST ou PUT.");
                return;
            }
            if (!autorizacao.StartsWith("Basic "))
            {
                resposta.StatusCode = 403;
                resposta.Write("Autenticação Basic necessária.");
                return;
            }
            string usuario = Encoding.UTF8.GetString(Convert.FromBase64String(autorizacao.Substring(6))).Split(':')[0];
            byte[] corpo;
            using (var memoria = new MemoryStream())
            {
                pedido.InputStream.CopyTo(memoria);
                corpo = memoria.ToArray();
            }
            string sha1;
            using (var hash = SHA1.Create())
                sha1 = string.Concat(hash.ComputeHash(corpo).Select(b => b.ToString("x2")));
            string parametros = string.Join("&", pedido.QueryString.AllKeys.Select(k => k + "=" + pedido.QueryString[k]));

            resposta.ContentType = "application/json";
            resposta.Write(string.Format("{{\"recurso\":\"{0}\",\"usuario\":\"{1}\",\"tipo\":\"{2}\",\"parametros\":\"{3}\",\"tamanho\":{4},\"sha1\":\"{5}\"}}",
                HttpUtility.JavaScriptStringEncode(pedido.FilePath), HttpUtility.JavaScriptStringEncode(usuario), HttpUtility.JavaScriptStringEncode(pedido.ContentType),
                HttpUtility.JavaScriptStringEncode(parametros), corpo.Length, sha1));
        }
    }
}
