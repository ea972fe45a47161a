using System.Text.RegularExpressions;

namespace Repositorio.Util
{
    /// <summary>Métodos de extensão de uso geral.</summary>
    public static class Extensoes
    {
        /// <summary>Compara o texto com o padrão como o LIKE do SQL ('%' qualquer sequência, '_' um caractere), sem diferenciar maiúsculas.</summary>
        public static bool ConsisteLike(this string pTexto, string pPadrao)
        {
            if (pTexto == null || pPadrao == null)
                return false;
            string regex = "^" + Regex.Escape(pPadrao).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(pTexto, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>Completa o texto à esquerda com o caractere até o tamanho informado.</summary>
        public static string LPad(this string pTexto, int pTamanho, char pCaractere)
        {
            return (pTexto ?? "").PadLeft(pTamanho, pCaractere);
        }
    }
}
