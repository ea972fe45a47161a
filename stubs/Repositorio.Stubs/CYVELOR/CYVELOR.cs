// Substituto da API REST de pedidos da CYVELOR: GET CYVELOR/order.ashx/all devolve (JSON) os pedidos pendentes, os arquivos
// /var/tmp/repositorio-terceiros/cyvelor/pedidos/<id>.json; POST CYVELOR/order.ashx com {"id": ..., ...} marca o pedido
// como processado (o corpo recebido vai para cyvelor/processados/<id>.json). Exige "Authorization: Bearer <cyvelor/token>".
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Script.Serialization;

namespace Repositorio.Stubs
{
    public class CYVELOR : IHttpHandler
    {
        private const string Pasta = "/var/tmp/repositorio-terceiros/cyvelor";

        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            string token = File.Exists(Path.Combine(Pasta, "token")) ? File.ReadAllText(Path.Combine(Pasta, "token")).Trim() : null;
            if (token == null || context.Request.Headers["Authorization"] != "Bearer " + token)
            {
                context.Response.StatusCode = 401;
                return;
            }
            string pedidos = Path.Combine(Pasta, "pedidos");
            context.Response.ContentType = "application/json";
            if (context.Request.HttpMethod == "GET" && context.Request.PathInfo.Trim('/') == "all")
            {
                var arquivos = Directory.Exists(pedidos) ? Directory.GetFiles(pedidos, "*.json").OrderBy(a => a) : Enumerable.Empty<string>();
                context.Response.Write("[" + string.Join(",", arquivos.Select(File.ReadAllText)) + "]");
            }
            else if (context.Request.HttpMethod == "POST")
            {
                string corpo = new StreamReader(context.Request.InputStream).ReadToEnd();
                string id = new JavaScriptSerializer().Deserialize<PedidoProcessado>(corpo)?.id;
                string arquivo = Path.Combine(pedidos, (id ?? "") + ".json");
                if (string.IsNullOrEmpty(id) || !File.Exists(arquivo))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Write("{\"message\":\"Pedido não encontrado.\"}");
                    return;
                }
                Directory.CreateDirectory(Path.Combine(Pasta, "processados"));
                File.WriteAllText(Path.Combine(Pasta, "processados", id + ".json"), corpo);
                File.Delete(arquivo);
                context.Response.Write("{\"message\":\"Pedido processado.\"}");
            }
            else
                context.Response.StatusCode = 404;
        }

        public class PedidoProcessado { public string id { get; set; } }
    }
}
