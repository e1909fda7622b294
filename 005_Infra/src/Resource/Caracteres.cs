using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Infra.Resource
{
    /// <summary>
    /// Text clean-up used before documents, postal codes and phones are searched or sent.
    /// </summary>
    public static class Caracteres
    {
        /// <summary>
        /// Keeps letters, digits and spaces only: "01310-100" gives "01310100" and "(11) 9876-5432"
        /// gives "11 98765432". With removerAcentos the accents go first, so "São" gives "Sao";
        /// without it accented letters are kept. Null or empty comes back as it was.
        /// </summary>
        public static string RemoverCaracteresEspeciais(string texto, bool removerAcentos)
        {
            if (string.IsNullOrEmpty(texto))
            {
                return texto;
            }

            if (removerAcentos)
            {
                texto = RemoverAcentos(texto);
            }

            return new string(texto.Where(c => char.IsLetterOrDigit(c) || c == ' ').ToArray());
        }

        /// <summary>
        /// "ação" gives "acao": each letter loses its diacritic marks. Null or empty comes back as
        /// it was.
        /// </summary>
        public static string RemoverAcentos(string texto)
        {
            if (string.IsNullOrEmpty(texto))
            {
                return texto;
            }

            var decomposto = texto.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(decomposto.Length);
            foreach (var c in decomposto)
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                {
                    sb.Append(c);
                }
            }

            return sb.ToString().Normalize(NormalizationForm.FormC);
        }

        /// <summary>
        /// The digits of texto in order, or an empty string when it has none or is null.
        /// </summary>
        public static string SomenteNumero(string texto)
        {
            if (string.IsNullOrEmpty(texto))
            {
                return string.Empty;
            }

            return new string(texto.Where(c => c >= '0' && c <= '9').ToArray());
        }

        /// <summary>
        /// True only for a non-empty text made of the digits 0 to 9 alone.
        /// </summary>
        public static bool IsNumeric(string texto)
        {
            return !string.IsNullOrEmpty(texto) && texto.All(c => c >= '0' && c <= '9');
        }

        /// <summary>
        /// A single address of the form name@domain.tld, with no spaces.
        /// </summary>
        public static bool IsValidEmail(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
            {
                return false;
            }

            return Regex.IsMatch(texto, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
