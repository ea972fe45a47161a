/*
 * Uploads, lists and deletes files in one folder of an FTP server. Paths are built from a root
 * URI, the configured folder, an optional subfolder and the file name. Every operation opens a
 * fresh FtpWebRequest with the same credentials, binary mode and passive setting. Uploading first
 * creates each level of the folder path.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;

namespace Repositorio.Util
{
    /// <summary>Entrada da listagem de uma pasta do FTP.</summary>
    public class ArquivoFTP
    {
        public string Nome { get; set; }
        public long Size { get; set; }
    }

    /// <summary>Envio de arquivos a uma pasta de um servidor FTP (FtpWebRequest).</summary>
    public class FTPHelperExportacao
    {
        private readonly string usuario;
        private readonly string senha;
        private readonly bool modoPassivo;
        private readonly Uri raiz;
        private readonly string pasta;

        public FTPHelperExportacao(string pServidor, string pUsuario, string pSenha, int? pPorta, string pCaminhoPasta, bool pModoPassivo)
        {
            usuario = pUsuario;
            senha = pSenha;
            modoPassivo = pModoPassivo;
            // The port defaults to 21 when none is given.
            raiz = new UriBuilder("ftp", pServidor, pPorta ?? 21, "/").Uri;
            // Slashes are trimmed from both ends so the folder joins cleanly. "/exp/out/" becomes
            // "exp/out".
            pasta = (pCaminhoPasta ?? "").Trim('/');
        }

        private FtpWebRequest Requisicao(string pCaminho, string pMetodo)
        {
            // Each path segment is escaped separately, so names with spaces or '#' are encoded
            // while the slashes still separate folders.
            var requisicao = (FtpWebRequest)WebRequest.Create(new Uri(raiz, string.Join("/", pCaminho.Split('/').Select(Uri.EscapeDataString))));
            requisicao.Method = pMetodo;
            requisicao.Credentials = new NetworkCredential(usuario, senha);
            requisicao.UsePassive = modoPassivo;
            requisicao.UseBinary = true;
            requisicao.KeepAlive = false;
            return requisicao;
        }

        private string Caminho(string pSubPasta, string pNome)
        {
            // Empty parts are skipped. With folder "exp", no subfolder and name "a.xml", the path
            // is "exp/a.xml". With all parts empty, the path is "".
            return string.Join("/", new[] { pasta, (pSubPasta ?? "").Trim('/'), pNome }.Where(x => !string.IsNullOrEmpty(x)));
        }

        /// <summary>Cria as pastas do caminho configurado que ainda não existem e grava o arquivo nele.</summary>
        public void uploadByteArray(string pNomeArquivo, byte[] pConteudo)
        {
            string atual = "";
            // Creates the folders one level at a time ("exp/", then "exp/out/"). A server answers
            // MakeDirectory on an existing folder with an error, so WebException is ignored here.
            foreach (var parte in pasta.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
            {
                atual += parte + "/";
                try { Requisicao(atual, WebRequestMethods.Ftp.MakeDirectory).GetResponse().Close(); }
                catch (WebException) { }
            }
            var requisicao = Requisicao(Caminho(null, pNomeArquivo), WebRequestMethods.Ftp.UploadFile);
            requisicao.ContentLength = pConteudo.Length;
            using (var envio = requisicao.GetRequestStream())
                envio.Write(pConteudo, 0, pConteudo.Length);
            requisicao.GetResponse().Close();
        }

        /// <summary>O arquivo na listagem da pasta (nome sem diferenciar maiúsculas); Size -1 quando não está lá.</summary>
        public ArquivoFTP listarArquivoDetalhe(string pSubPasta, string pNomeArquivo)
        {
            string listagem;
            // When the name part is empty, the path ends with the subfolder, and the trailing
            // slash asks for a listing of that folder. For folder "exp" and no subfolder, the
            // request goes to "exp/".
            using (var resposta = Requisicao(Caminho(pSubPasta, "") + "/", WebRequestMethods.Ftp.ListDirectoryDetails).GetResponse())
            using (var leitor = new StreamReader(resposta.GetResponseStream()))
                listagem = leitor.ReadToEnd();
            foreach (var linha in listagem.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                // formato Unix: permissões, links, dono, grupo, tamanho, mês, dia, hora/ano, nome
                var campos = linha.Split(new[] { ' ' }, 9, StringSplitOptions.RemoveEmptyEntries);
                // Lines in any other layout, directories with a different name, or a size that
                // does not parse are skipped, so only an exact Unix-style entry for the file gives
                // its size.
                if (campos.Length == 9 && string.Equals(campos[8], pNomeArquivo, StringComparison.OrdinalIgnoreCase) && long.TryParse(campos[4], out long tamanho))
                    return new ArquivoFTP { Nome = campos[8], Size = tamanho };
            }
            return new ArquivoFTP { Nome = pNomeArquivo, Size = -1 };
        }

        public void deleteFile(string pNomeArquivo)
        {
            Requisicao(Caminho(null, pNomeArquivo), WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
        }
    }
}
