using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Repositorio.Util
{
    /// <summary>
    /// Movimentação dos arquivos de EDI: da origem (pasta ou FTP) para a pasta de trabalho da programação, e dela para o backup.
    /// </summary>
    public abstract class ProcessamentoEDI
    {
        /// <summary>Move os arquivos pendentes da origem para destino\subpasta; retorna essa pasta.</summary>
        public abstract string moveEDI(string origem, string destino, string subpasta);

        /// <summary>Arquivos da pasta de trabalho, por nome.</summary>
        public IList<FileInfo> getPendente(string diretorio)
        {
            return new DirectoryInfo(diretorio).GetFiles().OrderBy(x => x.Name).ToList();
        }

        protected static string CriarPasta(string destino, string subpasta)
        {
            string pasta = Path.Combine(destino, subpasta);
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        /// <summary>Move o arquivo processado da pasta de trabalho para a pasta de backup (substitui um de mesmo nome).</summary>
        public static void moveEDIBackup(FileInfo arquivo, string destino, string backup)
        {
            Directory.CreateDirectory(backup);
            string alvo = Path.Combine(backup, arquivo.Name);
            if (File.Exists(alvo))
                File.Delete(alvo);
            File.Move(Path.Combine(destino, arquivo.Name), alvo);
        }
    }
}
