// Hospedeiro dos substitutos (stand-ins) dos serviços externos: HttpListener em http://127.0.0.1:8090/ que entrega cada
// pedido ao ASP.NET do Mono (ApplicationHost sobre a pasta do projeto, acima de bin/), que serve os .asmx (WebService) e .ashx
// (IHttpHandler) desta pasta. O caminho pedido é resolvido sem distinguir maiúsculas (os chamadores escrevem
// "DrateVio/EDIWS", "dratevio/ediws", ...). Substitui o IIS onde rodam o EDIWS, o WebRPT e os serviços de terceiros.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using Npgsql;

namespace Repositorio.Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string prefixo = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            string raiz = Path.GetDirectoryName(AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/')); // a pasta acima de bin/
            while (true)
            {
                var hospedeiro = (Hospedeiro)ApplicationHost.CreateApplicationHost(typeof(Hospedeiro), "/", raiz);
                try { hospedeiro.Escutar(prefixo); }
                catch (AppDomainUnloadedException) { } // o ASP.NET recicla o domínio (arquivos alterados): cria outro
            }
        }
    }

    /// <summary>Laço do HttpListener, dentro do domínio do ASP.NET.</summary>
    public class Hospedeiro : MarshalByRefObject
    {
        public override object InitializeLifetimeService() { return null; }

        public void Escutar(string prefixo)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefixo);
            listener.Start();
            Console.WriteLine("Repositorio.Stubs em " + prefixo);
            try
            {
                while (true)
                {
                    var contexto = listener.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Atender(contexto));
                }
            }
            finally { listener.Close(); }
        }

        private static void Atender(HttpListenerContext contexto)
        {
            try { HttpRuntime.ProcessRequest(new Pedido(contexto)); }
            catch (Exception ex) { Console.WriteLine(ex); contexto.Response.StatusCode = 500; contexto.Response.Close(); }
        }
    }

    /// <summary>Um pedido HTTP entregue ao ASP.NET: lê do HttpListenerRequest e escreve no HttpListenerResponse.</summary>
    public class Pedido : SimpleWorkerRequest
    {
        private readonly HttpListenerContext contexto;
        private readonly string arquivo, resto, fisico;

        public Pedido(HttpListenerContext contexto) : base("", contexto.Request.Url.Query.TrimStart('?'), null)
        {
            this.contexto = contexto;
            // cada trecho do caminho casa com o arquivo ou pasta de mesmo nome sem distinguir maiúsculas; o que segue o
            // arquivo (.asmx/Metodo) é o PathInfo
            fisico = HttpRuntime.AppDomainAppPath.TrimEnd('/');
            var trechos = Uri.UnescapeDataString(contexto.Request.Url.AbsolutePath).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            int i = 0;
            for (; i < trechos.Length && Directory.Exists(fisico); i++)
            {
                var achado = Directory.EnumerateFileSystemEntries(fisico).Select(Path.GetFileName)
                    .FirstOrDefault(n => string.Equals(n, trechos[i], StringComparison.OrdinalIgnoreCase));
                if (achado == null) break;
                trechos[i] = achado;
                fisico = Path.Combine(fisico, achado);
            }
            arquivo = "/" + string.Join("/", trechos.Take(i));
            resto = i < trechos.Length ? "/" + string.Join("/", trechos.Skip(i)) : "";
        }

        public override string GetUriPath() { return arquivo + resto; }
        public override string GetFilePath() { return arquivo; }
        public override string GetPathInfo() { return resto; }
        public override string GetFilePathTranslated() { return fisico; }
        public override string GetRawUrl() { return arquivo + resto + contexto.Request.Url.Query; }

        public override string GetHttpVerbName() { return contexto.Request.HttpMethod; }
        public override string GetRemoteAddress() { return contexto.Request.RemoteEndPoint.Address.ToString(); }
        public override string GetKnownRequestHeader(int indice) { return contexto.Request.Headers[GetKnownRequestHeaderName(indice)]; }
        public override string GetUnknownRequestHeader(string nome) { return contexto.Request.Headers[nome]; }
        public override string[][] GetUnknownRequestHeaders()
        {
            return contexto.Request.Headers.AllKeys.Where(n => GetKnownRequestHeaderIndex(n) < 0)
                .Select(n => new[] { n, contexto.Request.Headers[n] }).ToArray();
        }
        public override int ReadEntityBody(byte[] buffer, int tamanho) { return contexto.Request.InputStream.Read(buffer, 0, tamanho); }
        public override void SendStatus(int codigo, string descricao) { contexto.Response.StatusCode = codigo; contexto.Response.StatusDescription = descricao; }
        public override void SendKnownResponseHeader(int indice, string valor) { SendUnknownResponseHeader(GetKnownResponseHeaderName(indice), valor); }
        public override void SendUnknownResponseHeader(string nome, string valor)
        {
            if (nome == "Content-Length") contexto.Response.ContentLength64 = long.Parse(valor);
            else if (nome != "Transfer-Encoding" && nome != "Connection") contexto.Response.Headers[nome] = valor;
        }
        public override void SendResponseFromMemory(byte[] dados, int tamanho) { contexto.Response.OutputStream.Write(dados, 0, tamanho); }
        public override void FlushResponse(bool final) { contexto.Response.OutputStream.Flush(); }
        public override void EndOfRequest() { contexto.Response.Close(); }
    }

    /// <summary>Banco dos substitutos que gravam o que o serviço real gravaria: ConnDB do web.config.</summary>
    public static class Banco
    {
        public static string ConnDB { get { return ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString; } }

        /// <summary>Executa um comando com os parâmetros @p0, @p1, ...; devolve as linhas afetadas.</summary>
        public static int Executar(string sql, params object[] valores)
        {
            using (var con = new NpgsqlConnection(ConnDB))
            using (var cmd = new NpgsqlCommand(sql, con))
            {
                for (int i = 0; i < valores.Length; i++) cmd.Parameters.AddWithValue("p" + i, valores[i] ?? DBNull.Value);
                con.Open();
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
