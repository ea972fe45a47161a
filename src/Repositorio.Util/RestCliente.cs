/*
 * Builds and sends one HTTP request to url/recurso and returns whether it succeeded together with
 * the response body or the error text. Parameters go into the query string or into headers by
 * their type. login sets a Basic Authorization header, and certificado adds a client certificate.
 * All MakeRequest overloads end in the same HttpWebRequest path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace Repositorio.Util
{
    public enum HttpVerb { GET = 1, POST = 2, PUT = 3, DELETE = 4 }

    public enum TipoAutenticacao { None = 1, Basic = 2 }

    /// <summary>Onde vai o parâmetro: na query string da URL ou num cabeçalho.</summary>
    public enum TipoParametro { QueryString = 1, Header = 2 }

    public enum TipoClient { WebRequest = 1, HttpClientSync = 2, HttpClientAsync = 3 }

    /// <summary>
    /// Success is an alias with the same value as Sucesso, so either name compares equal.
    /// </summary>
    public enum SituacaoRetorno { Sucesso = 1, Erro = 2, Success = Sucesso }

    public class RestParametro
    {
        public string nome { get; set; }
        public string valor { get; set; }
        public TipoParametro tipo { get; set; }
    }

    public class RestRetorno
    {
        public SituacaoRetorno situacao { get; set; }
        public string descricaoRetorno { get; set; }
    }

    /// <summary>Chamada a um serviço REST/HTTP (HttpWebRequest): URL + recurso, parâmetros, autenticação, certificado do cliente e corpo.</summary>
    public class RestCliente
    {
        private readonly string url;
        private readonly HttpVerb metodo;
        private readonly string contentType;
        private readonly string recurso;
        /// <summary>
        /// Set only by login. While it is null, no Authorization header is sent.
        /// </summary>
        private string autorizacao;

        public RestCliente(string pUrl, HttpVerb pMetodo, string pContentType, string pRecurso)
        {
            url = pUrl;
            metodo = pMetodo;
            contentType = pContentType;
            recurso = pRecurso;
        }

        public string postDados { get; set; }
        public List<RestParametro> parametros { get; } = new List<RestParametro>();
        public byte[] certificado { get; set; }
        public string senhaCertificado { get; set; }

        public void login(TipoAutenticacao pTipo, string pUsuario, string pSenha)
        {
            // The header is "Basic " plus the Base64 of the UTF-8 text "user:password". For user
            // "a" and password "b", that is "Basic YTpi". Any type other than Basic clears the
            // header.
            autorizacao = pTipo == TipoAutenticacao.Basic
                ? "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(pUsuario + ":" + pSenha))
                : null;
        }

        public RestRetorno MakeRequest()
        {
            return MakeRequest(TipoClient.WebRequest);
        }

        public RestRetorno MakeRequest(bool pAssincrono)
        {
            return MakeRequest(pAssincrono ? TipoClient.HttpClientAsync : TipoClient.WebRequest);
        }

        /// <summary>Faz a chamada (todos os tipos de cliente pelo HttpWebRequest); 2xx é Sucesso com o corpo da resposta.</summary>
        public RestRetorno MakeRequest(TipoClient pTipoClient)
        {
            string endereco = string.IsNullOrEmpty(recurso) ? url : url.TrimEnd('/') + "/" + recurso.TrimStart('/');
            // Names and values are percent-encoded. A null value becomes an empty value ("k=").
            var query = parametros.Where(p => p.tipo == TipoParametro.QueryString).Select(p => Uri.EscapeDataString(p.nome) + "=" + Uri.EscapeDataString(p.valor ?? "")).ToList();
            if (query.Count > 0)
                endereco += (endereco.Contains("?") ? "&" : "?") + string.Join("&", query);

            var requisicao = (HttpWebRequest)WebRequest.Create(endereco);
            requisicao.Method = metodo.ToString();
            if (autorizacao != null)
                requisicao.Headers[HttpRequestHeader.Authorization] = autorizacao;
            foreach (var cabecalho in parametros.Where(p => p.tipo == TipoParametro.Header))
                requisicao.Headers[cabecalho.nome] = cabecalho.valor;
            if (certificado != null)
                requisicao.ClientCertificates.Add(new X509Certificate2(certificado, senhaCertificado));
            try
            {
                // GET never sends a body. For other verbs, a null postDados sends no body, while
                // an empty string sends a zero-length body with the content type set.
                if (metodo != HttpVerb.GET && postDados != null)
                {
                    var corpo = Encoding.UTF8.GetBytes(postDados);
                    requisicao.ContentType = contentType;
                    requisicao.ContentLength = corpo.Length;
                    using (var envio = requisicao.GetRequestStream())
                        envio.Write(corpo, 0, corpo.Length);
                }
                using (var resposta = (HttpWebResponse)requisicao.GetResponse())
                using (var leitor = new StreamReader(resposta.GetResponseStream()))
                    return new RestRetorno { situacao = SituacaoRetorno.Sucesso, descricaoRetorno = leitor.ReadToEnd() };
            }
            catch (WebException ex)
            {
                string corpo = null;
                if (ex.Response != null)
                    using (var leitor = new StreamReader(ex.Response.GetResponseStream()))
                        corpo = leitor.ReadToEnd();
                // The message is followed by the server's error body when there is one. For
                // example, a 404 gives the exception message plus the page text.
                return new RestRetorno { situacao = SituacaoRetorno.Erro, descricaoRetorno = ex.Message + (string.IsNullOrEmpty(corpo) ? "" : " " + corpo) };
            }
        }
    }
}
