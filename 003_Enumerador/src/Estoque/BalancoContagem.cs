using System.ComponentModel;

namespace Enumerador.Estoque
{
    /// <summary>
    /// Which count of a stock count a grid or lot line belongs to; Resultado is the final one posted to stock.
    /// </summary>
    public enum BalancoContagem
    {
        [Description("Contagem 1")] Contagem1 = 1,
        [Description("Contagem 2")] Contagem2 = 2,
        [Description("Contagem 3")] Contagem3 = 3,
        [Description("Resultado")] Resultado = 4,
    }
}
