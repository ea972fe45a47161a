using System.IO;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Repositorio.Util
{
    /// <summary>Envio de arquivos a uma pasta de um servidor SFTP (SSH.NET), autenticando com usuário e senha.</summary>
    public class SFTPHelper
    {
        private readonly SftpClient cliente;
        private readonly string pasta;

        /// <summary>Conecta ao servidor; o modo passivo do FTP não se aplica ao SFTP.</summary>
        public SFTPHelper(string pServidor, string pUsuario, string pSenha, int? pPorta, string pCaminhoPasta, bool pModoPassivo)
        {
            pasta = string.IsNullOrEmpty(pCaminhoPasta) ? "" : pCaminhoPasta.TrimEnd('/') + "/";
            cliente = new SftpClient(pServidor, pPorta ?? 22, pUsuario, pSenha);
            cliente.Connect();
        }

        public void upload(string pNomeArquivo, Stream pConteudo)
        {
            cliente.UploadFile(pConteudo, pasta + pNomeArquivo, true);
        }

        /// <summary>Tamanho do arquivo no servidor; -1 quando não existe.</summary>
        public long buscaTamanhoArquivo(string pNomeArquivo)
        {
            try
            {
                return cliente.GetAttributes(pasta + pNomeArquivo).Size;
            }
            catch (SftpPathNotFoundException)
            {
                return -1;
            }
        }

        public void deleteFile(string pNomeArquivo)
        {
            cliente.DeleteFile(pasta + pNomeArquivo);
        }

        public void desconecta()
        {
            if (cliente.IsConnected)
                cliente.Disconnect();
            cliente.Dispose();
        }
    }
}
