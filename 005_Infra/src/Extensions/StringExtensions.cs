using Infra.Resource;

namespace Infra.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The digits of the text, as Caracteres.SomenteNumero gives them.
        /// </summary>
        public static string SomenteNumero(this string texto)
        {
            return Caracteres.SomenteNumero(texto);
        }
    }
}
