using System.Text.RegularExpressions;

namespace Infra.Security
{
    /// <summary>
    /// Cleans a filter value typed by the user before it is used in a query.
    /// </summary>
    public static class SQLInjection
    {
        /// <summary>
        /// The value without quotes, statement separators and comment markers, trimmed; null stays null.
        /// </summary>
        public static string GetValor(string valor)
        {
            if (valor == null)
                return null;

            return Regex.Replace(valor, @"('|""|;|--|/\*|\*/|\\)", "").Trim();
        }
    }
}
