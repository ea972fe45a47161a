using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Repositorio.Util
{
    /// <summary>Métodos de extensão de uso geral.</summary>
    public static class Extensoes
    {
        /// <summary>Compara o texto com o padrão como o LIKE do SQL ('%' qualquer sequência, '_' um caractere), sem diferenciar maiúsculas.</summary>
        public static bool ConsisteLike(this string pTexto, string pPadrao)
        {
            return pTexto != null && pPadrao != null && pTexto.like(pPadrao);
        }

        /// <summary>Completa o texto à esquerda com o caractere até o tamanho informado.</summary>
        public static string LPad(this string pTexto, int pTamanho, char pCaractere)
        {
            return (pTexto ?? "").PadLeft(pTamanho, pCaractere);
        }

        /// <summary>Os textos entre cada início e o fim seguinte (ex.: os nomes de "{? PARAM nome}").</summary>
        public static IEnumerable<string> GetSubStrings(this string pTexto, string pInicio, string pFim)
        {
            foreach (Match m in Regex.Matches(pTexto ?? "", Regex.Escape(pInicio) + "(.*?)" + Regex.Escape(pFim)))
                yield return m.Groups[1].Value;
        }

        /// <summary>Comparação no estilo LIKE do SQL (% qualquer texto, _ um caractere), sem diferenciar maiúsculas.</summary>
        public static bool like(this string pTexto, string pPadrao)
        {
            string regex = "^" + Regex.Escape(pPadrao).Replace("%", ".*").Replace("_", ".") + "$";
            return Regex.IsMatch(pTexto ?? "", regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
