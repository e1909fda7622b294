using System.Linq;
using System.Text;

namespace Infra.Security
{
    /// <summary>
    /// Cleans a value a user typed before it is written into SQL text: only letters, digits and
    /// the separators . / _ - stay, so no quote, blank, operator, parenthesis, statement end or
    /// comment ("--") can reach the command. Null stays null.
    /// </summary>
    public static class SQLInjection
    {
        public static string GetValor(string valor)
        {
            if (valor == null)
                return null;

            var limpo = new StringBuilder();
            foreach (var c in valor.Where(c => char.IsLetterOrDigit(c) || c == '.' || c == '/' || c == '_' || c == '-'))
            {
                if (c == '-' && limpo.Length > 0 && limpo[limpo.Length - 1] == '-')
                    continue;
                limpo.Append(c);
            }

            return limpo.ToString();
        }
    }
}
