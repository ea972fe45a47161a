// Substituto do serviço de criptografia do portal DratevioI (<DratevioI_Url>/web/services/cryptoprovider.svc/rest/EncryptUrl,
// REST JSON): recebe por POST o corpo "{url:<link>}" e devolve {"absoluteUrl": ...}, o endereço do portal com o link
// cifrado (AES, chave deste substituto) em base64url no parâmetro k. Aqui DratevioI_Url aponta para DratevioI/DratevioI.ashx.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;

namespace Repositorio.Stubs
{
    public class DratevioI : IHttpHandler
    {
        public bool IsReusable { get { return true; } }

        public void ProcessRequest(HttpContext context)
        {
            string caminho = context.Request.PathInfo;
            int servicos = caminho.IndexOf("/services/cryptoprovider.svc/rest/", StringComparison.OrdinalIgnoreCase);
            if (context.Request.HttpMethod != "POST" || servicos < 0 || !caminho.EndsWith("/EncryptUrl", StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                return;
            }
            string corpo = new StreamReader(context.Request.InputStream).ReadToEnd().Trim();
            if (!corpo.StartsWith("{url:") || !corpo.EndsWith("}"))
            {
                context.Response.StatusCode = 400;
                context.Response.Write("Corpo esperado: {url:<link>}");
                return;
            }
            byte[] link = Encoding.UTF8.GetBytes(corpo.Substring(5, corpo.Length - 6).Trim());
            byte[] cifrado;
            using (var aes = Aes.Create())
            using (var sha = SHA256.Create())
            {
                aes.Key = sha.ComputeHash(Encoding.UTF8.GetBytes("DratevioI cryptoprovider"));
                aes.IV = new byte[16];
                using (var cifrador = aes.CreateEncryptor())
                    cifrado = cifrador.TransformFinalBlock(link, 0, link.Length);
            }
            string portal = "http://" + context.Request.Headers["Host"] + context.Request.FilePath + caminho.Substring(0, servicos) + "/Arquivo.aspx?k=";
            context.Response.ContentType = "application/json";
            context.Response.Write("{\"absoluteUrl\":\"" + HttpUtility.JavaScriptStringEncode(portal +
                Convert.ToBase64String(cifrado).TrimEnd('=').Replace('+', '-').Replace('/', '_')) + "\"}");
        }
    }
}
