// Substituto dos serviços SOAP da Unidocs (HBSIS), portal de onde o embarcador baixa os CT-e emitidos pelas transportadoras:
// WsAutenticacao (autenticar) e WsConsultaDownloadCTe (consultaDocumento, obterResultadoConsulta, realizarDownloadArquivos),
// namespace "http://ws.unidocs.com.br/". Serve os XMLs da pasta /var/tmp/repositorio-terceiros/unidocs/<cnpj>/<aaaa-mm-dd>/
// (a senha do CNPJ no arquivo <cnpj>/senha); o download devolve o zip deles em base64.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Web.Services;
using System.Xml.Serialization;

namespace Repositorio.Stubs
{
    public static class Unidocs
    {
        public const string Pasta = "/var/tmp/repositorio-terceiros/unidocs";
        /// <summary>Sessões abertas: idSessao → CNPJ.</summary>
        public static readonly ConcurrentDictionary<string, string> Sessoes = new ConcurrentDictionary<string, string>();
        /// <summary>Consultas (e o seu arquivo compactado, de mesmo código): código → arquivos XML encontrados.</summary>
        public static readonly ConcurrentDictionary<long, string[]> Consultas = new ConcurrentDictionary<long, string[]>();
        /// <summary>Arquivos já baixados (para consultas "somente não consultados").</summary>
        public static readonly ConcurrentDictionary<string, bool> Baixados = new ConcurrentDictionary<string, bool>();
        private static long ultimaConsulta;

        public static long NovaConsulta(string[] arquivos)
        {
            long codigo = Interlocked.Increment(ref ultimaConsulta);
            Consultas[codigo] = arquivos;
            return codigo;
        }
    }

    [WebService(Namespace = "http://ws.unidocs.com.br/")]
    public class WsAutenticacao : WebService
    {
        public class respostaAutenticacao { public int codigo; public string mensagem; public string idSessao; }

        [WebMethod]
        [return: XmlElement("return")]
        public respostaAutenticacao autenticar(string cnpj, string senha)
        {
            string arquivoSenha = Path.Combine(Unidocs.Pasta, cnpj ?? "", "senha");
            if (!File.Exists(arquivoSenha) || File.ReadAllText(arquivoSenha).Trim() != senha)
                return new respostaAutenticacao { codigo = 20, mensagem = "CNPJ ou senha inválidos." };
            string sessao = Guid.NewGuid().ToString("N");
            Unidocs.Sessoes[sessao] = cnpj;
            return new respostaAutenticacao { codigo = 10, mensagem = "Autenticado.", idSessao = sessao };
        }
    }

    [WebService(Namespace = "http://ws.unidocs.com.br/")]
    public class WsConsultaDownloadCTe : WebService
    {
        public class respostaConsultaDocumento { public int codigo; public string mensagem; public long codigoRequisicaoConsulta; }
        public class respostaResultadoConsulta
        {
            public int codigo; public string mensagem; public int statusRequisicaoConsulta;
            [XmlElement("codigoArquivos")] public long[] codigoArquivos;
        }
        public class respostaDownload { public int codigo; public string mensagem; public int statusArquivoCompactado; public string conteudoArquivo; }

        /// <summary>XMLs do CNPJ da sessão na data (as NF-e só com anexarNfe), do embarcador quando informado.</summary>
        [WebMethod]
        [return: XmlElement("return")]
        public respostaConsultaDocumento consultaDocumento(string idSessao, string cnpjEmbarcador, string dataConsulta, bool somenteNaoConsultados, bool anexarNfe)
        {
            if (idSessao == null || !Unidocs.Sessoes.TryGetValue(idSessao, out string cnpj))
                return new respostaConsultaDocumento { codigo = 525, mensagem = "Sessão expirada." };
            string pasta = Path.Combine(Unidocs.Pasta, cnpj, dataConsulta ?? "");
            var arquivos = (Directory.Exists(pasta) ? Directory.GetFiles(pasta, "*.xml") : new string[0])
                .Where(a => !somenteNaoConsultados || !Unidocs.Baixados.ContainsKey(a))
                .Where(a => anexarNfe || !File.ReadAllText(a).Contains("<nfeProc"))
                .Where(a => string.IsNullOrEmpty(cnpjEmbarcador) || File.ReadAllText(a).Contains("<CNPJ>" + cnpjEmbarcador + "</CNPJ>"))
                .OrderBy(a => a).ToArray();
            return new respostaConsultaDocumento { codigo = 11, mensagem = "Consulta registrada.", codigoRequisicaoConsulta = Unidocs.NovaConsulta(arquivos) };
        }

        [WebMethod]
        [return: XmlElement("return")]
        public respostaResultadoConsulta obterResultadoConsulta(string idSessao, long codigoRequisicaoConsulta)
        {
            if (idSessao == null || !Unidocs.Sessoes.ContainsKey(idSessao))
                return new respostaResultadoConsulta { codigo = 525, mensagem = "Sessão expirada." };
            if (!Unidocs.Consultas.TryGetValue(codigoRequisicaoConsulta, out string[] arquivos))
                return new respostaResultadoConsulta { codigo = 30, mensagem = "Requisição não encontrada." };
            if (arquivos.Length == 0)
                return new respostaResultadoConsulta { codigo = 13, mensagem = "Nenhum documento encontrado.", statusRequisicaoConsulta = 4 };
            return new respostaResultadoConsulta { codigo = 13, mensagem = arquivos.Length + " documento(s).", statusRequisicaoConsulta = 3, codigoArquivos = new[] { codigoRequisicaoConsulta } };
        }

        [WebMethod]
        [return: XmlElement("return")]
        public respostaDownload realizarDownloadArquivos(string idSessao, int codigoArquivoCompactado)
        {
            if (idSessao == null || !Unidocs.Sessoes.ContainsKey(idSessao))
                return new respostaDownload { codigo = 525, mensagem = "Sessão expirada." };
            if (!Unidocs.Consultas.TryGetValue(codigoArquivoCompactado, out string[] arquivos) || arquivos.Length == 0)
                return new respostaDownload { codigo = 31, mensagem = "Arquivo não encontrado." };
            using (var memoria = new MemoryStream())
            {
                using (var zip = new ZipArchive(memoria, ZipArchiveMode.Create, true))
                    foreach (string arquivo in arquivos)
                    {
                        using (var entrada = zip.CreateEntry(Path.GetFileName(arquivo)).Open())
                        using (var origem = File.OpenRead(arquivo))
                            origem.CopyTo(entrada);
                        Unidocs.Baixados[arquivo] = true;
                    }
                return new respostaDownload { codigo = 14, mensagem = "Arquivo disponível.", statusArquivoCompactado = 3, conteudoArquivo = Convert.ToBase64String(memoria.ToArray()) };
            }
        }
    }
}
