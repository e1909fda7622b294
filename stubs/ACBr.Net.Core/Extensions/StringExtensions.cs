// Stand-in for ACBr.Net.Core's string extensions (ACBr.Net.Core.Extensions), which no package
// registry serves: only the members this program calls.
using System.Linq;

namespace ACBr.Net.Core.Extensions
{
    public static class StringExtensions
    {
        /// <summary>Keeps only the digits of the text; null gives "".</summary>
        public static string OnlyNumbers(this string texto)
        {
            return texto == null ? string.Empty : new string(texto.Where(char.IsDigit).ToArray());
        }
    }
}
