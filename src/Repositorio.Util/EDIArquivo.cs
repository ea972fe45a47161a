/*
 * Moves every file in the origin folder whose name matches the mask into destino\subpasta and
 * returns that folder. A null or empty mask means "*", which matches all files.
 */
using System.IO;

namespace Repositorio.Util
{
    /// <summary>Arquivos de EDI numa pasta local (ou de rede).</summary>
    public class EDIArquivo : ProcessamentoEDI
    {
        private readonly string mascara;

        public EDIArquivo(string pMascara = null)
        {
            mascara = string.IsNullOrEmpty(pMascara) ? "*" : pMascara;
        }

        public override string moveEDI(string origem, string destino, string subpasta)
        {
            string pasta = CriarPasta(destino, subpasta);
            foreach (string arquivo in Directory.GetFiles(origem, mascara))
            {
                string alvo = Path.Combine(pasta, Path.GetFileName(arquivo));
                // File.Move throws when the target exists, so a file left from an earlier run is
                // deleted first and then replaced.
                if (File.Exists(alvo))
                    File.Delete(alvo);
                File.Move(arquivo, alvo);
            }
            return pasta;
        }
    }
}
