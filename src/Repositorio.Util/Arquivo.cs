using System;
using System.IO;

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
    }
}
