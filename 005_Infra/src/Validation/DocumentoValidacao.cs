/*
 * Strips a document down to its digits, rejects a wrong length or a single repeated digit, then
 * recomputes each check digit from the digits before it with a weight table and compares;
 * formatting reuses the same digit stripping.
 */
using System.Linq;

namespace Infra.Validation
{
    /// <summary>
    /// CPF and CNPJ check digits (modulo 11) and their display masks. Punctuation is ignored;
    /// a document of repeated digits (000.000.000-00) is invalid.
    /// </summary>
    public static class DocumentoValidacao
    {
        public static bool ValidaCPF(string cpf)
        {
            // Null or text without digits gives an empty array here, so the method returns false
            // instead of throwing.
            var d = Digitos(cpf);
            if (d.Length != 11 || d.Distinct().Count() == 1)
                return false;

            // The second check digit is computed over the first ten digits, including the first
            // check digit just verified.
            return d[9] == DigitoVerificador(d, 9, new[] { 10, 9, 8, 7, 6, 5, 4, 3, 2 })
                && d[10] == DigitoVerificador(d, 10, new[] { 11, 10, 9, 8, 7, 6, 5, 4, 3, 2 });
        }

        public static bool ValidaCNPJ(string cnpj)
        {
            var d = Digitos(cnpj);
            if (d.Length != 14 || d.Distinct().Count() == 1)
                return false;

            return d[12] == DigitoVerificador(d, 12, new[] { 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 })
                && d[13] == DigitoVerificador(d, 13, new[] { 6, 5, 4, 3, 2, 9, 8, 7, 6, 5, 4, 3, 2 });
        }

        /// <summary>
        /// 11 digits become 000.000.000-00 and 14 digits 00.000.000/0000-00; anything else is
        /// returned as it came (null stays null).
        /// </summary>
        public static string FormatarCpfCnpj(string documento)
        {
            if (documento == null)
                return null;

            var d = new string(Digitos(documento));
            // Parsing to long and formatting with zero padding keeps leading zeros, so eleven
            // digits starting with 0 still fill the whole mask.
            if (d.Length == 11)
                return long.Parse(d).ToString(@"000\.000\.000\-00");
            if (d.Length == 14)
                return long.Parse(d).ToString(@"00\.000\.000\/0000\-00");

            return documento;
        }

        private static char[] Digitos(string documento)
        {
            return (documento ?? "").Where(char.IsDigit).ToArray();
        }

        /// <summary>
        /// Weights the first quantidade digits; for example a sum of 162 leaves remainder 8 and
        /// gives digit 11 - 8 = 3, while remainders 0 and 1 give 0.
        /// </summary>
        private static char DigitoVerificador(char[] d, int quantidade, int[] pesos)
        {
            var soma = 0;
            for (var i = 0; i < quantidade; i++)
                soma += (d[i] - '0') * pesos[i];

            var resto = soma % 11;
            return (char)('0' + (resto < 2 ? 0 : 11 - resto));
        }
    }
}
