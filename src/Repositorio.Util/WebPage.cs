/*
 * Downloads the content of a URL with a GET and a timeout and returns it in memory together with a
 * file name. The name comes from the Content-Disposition header when present, otherwise from the
 * last segment of the final URL path.
 */
using System.IO;
using System.Net;

namespace Repositorio.Util
{
    /// <summary>Arquivo devolvido por uma URL: conteúdo e nome (do Content-Disposition, ou da URL).</summary>
    public class FileWebPage
    {
        public MemoryStream conteudoArquivo { get; set; }
        public string nomeArquivo { get; set; }
    }

    public static class WebPage
    {
        /// <summary>GET da URL com o tempo limite em milissegundos.</summary>
        public static FileWebPage get(string pUrl, int pTimeout)
        {
            var requisicao = (HttpWebRequest)WebRequest.Create(pUrl);
            // Timeout is in milliseconds.
            requisicao.Timeout = pTimeout;
            using (var resposta = (HttpWebResponse)requisicao.GetResponse())
            {
                var arquivo = new FileWebPage { conteudoArquivo = new MemoryStream() };
                resposta.GetResponseStream().CopyTo(arquivo.conteudoArquivo);
                string disposicao = resposta.Headers["Content-Disposition"];
                arquivo.nomeArquivo = string.IsNullOrEmpty(disposicao)
                    ? Path.GetFileName(resposta.ResponseUri.AbsolutePath)
                    : new System.Net.Mime.ContentDisposition(disposicao).FileName;
                return arquivo;
            }
        }
    }
}
