/*
 * Lists the conditions a dashboard filter can apply, numbered without gaps from 0 to 8, each with
 * a Description holding the label a user picks from.
 */
using System.ComponentModel;

namespace Enumerador.Bi
{
    /// <summary>
    /// Condition of a dashboard filter; Infra.Resource.Condicao gives its SQL operator.
    /// </summary>
    public enum TipoFiltro
    {
        [Description("Igual a")] Igual = 0,
        [Description("Diferente de")] Diferente = 1,
        [Description("Maior que")] Maior = 2,
        [Description("Maior ou igual a")] MaiorIgual = 3,
        [Description("Menor que")] Menor = 4,
        [Description("Menor ou igual a")] MenorIgual = 5,
        [Description("Semelhante")] Semelhante = 6,
        /// <summary>
        /// Per their labels, these last two test whether a value is empty or present instead of
        /// comparing it with another value.
        /// </summary>
        [Description("Vazio")] IsNull = 7,
        [Description("Não vazio")] IsNotNull = 8,
    }
}
