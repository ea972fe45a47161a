/*
 * Builds an in-memory ZIP archive from named byte arrays. Each ArquivoParaCompactar becomes one
 * entry holding its bytes, and CompressZip returns the finished archive.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Repositorio.Util
{
    public class ArquivoParaCompactar
    {
        public ArquivoParaCompactar(string pNomeArquivo, byte[] pConteudo)
        {
            nomeArquivo = pNomeArquivo;
            conteudo = pConteudo;
        }

        public string nomeArquivo { get; set; }
        public byte[] conteudo { get; set; }
    }

    public static class ArquivoCompactado
    {
        /// <summary>Um arquivo ZIP com os arquivos informados.</summary>
        public static byte[] CompressZip(List<ArquivoParaCompactar> pArquivos)
        {
            using (var memoria = new MemoryStream())
            {
                // leaveOpen true keeps the MemoryStream usable after the archive is disposed.
                // Disposing the archive writes the ZIP's closing records, so ToArray must come
                // after this using ends, or the result would be incomplete.
                using (var zip = new ZipArchive(memoria, ZipArchiveMode.Create, true))
                    foreach (var arquivo in pArquivos)
                        using (var entrada = zip.CreateEntry(arquivo.nomeArquivo).Open())
                            entrada.Write(arquivo.conteudo, 0, arquivo.conteudo.Length);
                return memoria.ToArray();
            }
        }
    }
}
