using System.Globalization;
using System.Linq;

namespace Infra.Resource
{
    /// <summary>
    /// Money text read from files (reconciliation imports) turned into the current culture's
    /// number format, so Convert.ToDecimal reads it.
    /// </summary>
    public static class Moeda
    {
        /// <summary>
        /// Drops the currency sign, quotes and spaces; the last '.' or ',' is taken as the decimal
        /// separator and the others as thousands separators. Empty text gives "0".
        /// </summary>
        public static string FormatParaMoeda(string valor)
        {
            var texto = new string((valor ?? "").Where(c => char.IsDigit(c) || c == '.' || c == ',' || c == '-').ToArray());
            if (texto.Trim('-').Length == 0)
                return 0m.ToString(CultureInfo.CurrentCulture);

            var separador = texto.LastIndexOfAny(new[] { '.', ',' });
            var inteiro = separador < 0 ? texto : texto.Substring(0, separador);
            var fracao = separador < 0 ? "" : texto.Substring(separador + 1);
            inteiro = inteiro.Replace(".", "").Replace(",", "");

            var numero = decimal.Parse((inteiro.Length == 0 || inteiro == "-" ? inteiro + "0" : inteiro) + (fracao.Length > 0 ? "." + fracao : ""), NumberStyles.Number, CultureInfo.InvariantCulture);
            return numero.ToString(CultureInfo.CurrentCulture);
        }
    }
}
