/*
 * Downloads EDI files from one FTP folder into a local folder, then deletes each one from the
 * server. The constructor fixes the folder URI, the credentials and a case-insensitive name mask.
 * moveEDI lists the folder, keeps only the names that match the mask, and for each file downloads
 * it, writes it locally and then sends a delete request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

namespace Repositorio.Util
{
    /// <summary>Arquivos de EDI num servidor FTP: baixa os que casam com a máscara e os apaga do servidor.</summary>
    public class EDIFTP : ProcessamentoEDI
    {
        private readonly string usuario;
        private readonly string senha;
        private readonly Uri pastaFtp;
        private readonly Regex mascara;

        public EDIFTP(string host, string usuario, string senha, string porta, string pastaFtp, string mascara)
        {
            this.usuario = usuario;
            this.senha = senha;
            this.pastaFtp = new UriBuilder("ftp", host, string.IsNullOrEmpty(porta) ? 21 : int.Parse(porta), (pastaFtp ?? "").Trim('/') + "/").Uri;
            // Converts the glob mask to an anchored regex. For example, "*.txt" becomes ^.*\.txt$
            // and '?' matches exactly one character.
            this.mascara = new Regex("^" + Regex.Escape(string.IsNullOrEmpty(mascara) ? "*" : mascara).Replace(@"\*", ".*").Replace(@"\?", ".") + "$", RegexOptions.IgnoreCase);
        }

        private FtpWebRequest Requisicao(Uri endereco, string metodo)
        {
            var requisicao = (FtpWebRequest)WebRequest.Create(endereco);
            requisicao.Method = metodo;
            requisicao.Credentials = new NetworkCredential(usuario, senha);
            requisicao.UsePassive = true;
            return requisicao;
        }

        private List<string> Listar()
        {
            using (var resposta = Requisicao(pastaFtp, WebRequestMethods.Ftp.ListDirectory).GetResponse())
            using (var leitor = new StreamReader(resposta.GetResponseStream()))
                return leitor.ReadToEnd().Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(Path.GetFileName).Where(x => mascara.IsMatch(x)).ToList();
        }

        /// <summary>A origem é o servidor (já no construtor): baixa os arquivos para destino\subpasta e os apaga do FTP.</summary>
        public override string moveEDI(string origem, string destino, string subpasta)
        {
            string pasta = CriarPasta(destino, subpasta);
            foreach (string nome in Listar())
            {
                var endereco = new Uri(pastaFtp, Uri.EscapeDataString(nome));
                using (var resposta = Requisicao(endereco, WebRequestMethods.Ftp.DownloadFile).GetResponse())
                using (var arquivo = File.Create(Path.Combine(pasta, nome)))
                    resposta.GetResponseStream().CopyTo(arquivo);
                // The delete request runs only after the local copy has been written. If the
                // download throws, the file stays on the server.
                Requisicao(endereco, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
            }
            return pasta;
        }
    }
}
