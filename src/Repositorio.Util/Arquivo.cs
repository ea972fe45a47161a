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

        /// <summary>Grava o conteúdo no arquivo (substitui um de mesmo nome); false quando não consegue.</summary>
        public static bool gravarArquivo(string pCaminhoArquivo, Stream pConteudo)
        {
            try
            {
                using (var arquivo = new FileStream(pCaminhoArquivo, FileMode.Create, FileAccess.Write))
                    pConteudo.CopyTo(arquivo);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        /// <summary>Tamanho do arquivo em bytes; -1 quando não se pode obter.</summary>
        public static long tamanhoArquivo(string pCaminhoArquivo)
        {
            var info = new FileInfo(pCaminhoArquivo);
            return info.Exists ? info.Length : -1;
        }

        public static void excluirArquivo(string pCaminhoArquivo)
        {
            File.Delete(pCaminhoArquivo);
        }

        public static Stream generateStreamFromByte(byte[] pConteudo)
        {
            return new MemoryStream(pConteudo);
        }

        /// <summary>Exclui o arquivo quando existe.</summary>
        public static void ExcluirArquivo(string pArquivo)
        {
            if (File.Exists(pArquivo))
                File.Delete(pArquivo);
        }

        /// <summary>Compacta os arquivos da pasta no zip (substitui um de mesmo nome).</summary>
        public static void CompactarZip(string pArquivoZip, string pPasta)
        {
            ExcluirArquivo(pArquivoZip);
            ZipFile.CreateFromDirectory(pPasta, pArquivoZip);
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
