using System;
using System.IO;
using System.IO.Compression;

namespace Repositorio.Util
{
    public static class Arquivo
    {
        /// <summary>Acrescenta uma linha ao arquivo, criando a pasta quando não existe.</summary>
        public static void GravarArquivo(string pCaminho, string pNomeArquivo, string pConteudo)
        {
            Directory.CreateDirectory(pCaminho);
            File.AppendAllText(Path.Combine(pCaminho, pNomeArquivo), pConteudo + Environment.NewLine);
        }

        /// <summary>Cria a pasta (e as pastas acima) quando não existe.</summary>
        public static void CreateFolder(string pCaminho)
        {
            Directory.CreateDirectory(pCaminho);
        }

        /// <summary>Exclui o arquivo quando existe.</summary>
        public static void ExcluirArquivo(string pArquivo)
        {
            if (File.Exists(pArquivo))
                File.Delete(pArquivo);
        }

        /// <summary>Extrai o zip na pasta de destino, substituindo os arquivos de mesmo nome.</summary>
        public static void DescompactarZip(string pArquivoZip, string pPastaDestino)
        {
            using (ZipArchive zip = ZipFile.OpenRead(pArquivoZip))
                foreach (ZipArchiveEntry entrada in zip.Entries)
                    if (!string.IsNullOrEmpty(entrada.Name))
                        entrada.ExtractToFile(Path.Combine(pPastaDestino, entrada.Name), true);
        }
    }
}
