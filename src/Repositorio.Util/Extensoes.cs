namespace Repositorio.Util
{
    /// <summary>Métodos de extensão de uso geral.</summary>
    public static class Extensoes
    {
        /// <summary>Completa o texto à esquerda com o caractere até o tamanho informado.</summary>
        public static string LPad(this string pTexto, int pTamanho, char pCaractere)
        {
            return (pTexto ?? "").PadLeft(pTamanho, pCaractere);
        }
    }
}
