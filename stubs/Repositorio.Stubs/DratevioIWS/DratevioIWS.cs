// Substituto do servidor de impressão do sistema (DratevioIWS, URL em aboutjetclass.urlwsimpressao, aqui
// DratevioIWS/Impressao.ashx/) na sincronização do armazenamento: POST .../SincronizarArmazenamento/<id> marca o item
// armazenamentosincronizacao <id> como sincronizado (situacao 2, dtsincronizacao) e responde {"erro": false, "mensagem": ...};
// um id que não existe tem a resposta {"erro": true, "mensagem": ...}.
using System.Web;
using System.Web.Script.Serialization;

namespace Repositorio.Stubs
{
    public class DratevioIWS : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            var trechos = context.Request.PathInfo.Trim('/').Split('/');
            if (context.Request.HttpMethod != "POST" || trechos.Length != 2 || trechos[0] != "SincronizarArmazenamento" || !long.TryParse(trechos[1], out long id))
            {
                context.Response.StatusCode = 404;
                return;
            }
            bool sincronizado = Banco.Executar("UPDATE armazenamentosincronizacao SET situacao = 2, dtsincronizacao = now() WHERE id = @p0", id) > 0;
            context.Response.ContentType = "application/json";
            context.Response.Write(new JavaScriptSerializer().Serialize(new
            {
                erro = !sincronizado,
                mensagem = sincronizado ? "Item " + id + " do armazenamento sincronizado." : "Item " + id + " do armazenamento não encontrado."
            }));
        }
    }
}
