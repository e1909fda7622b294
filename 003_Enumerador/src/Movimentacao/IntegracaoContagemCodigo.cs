/*
 * Picks the item key for count integration: code (0) or GTIN (1).
 */
using System.ComponentModel;


namespace Enumerador.Movimentacao
{
    public enum IntegracaoContagemCodigo : int
    {
        [Description("Código")]
        Codigo = 0,
        [Description("GTIN")]
        GTIN = 1
    }
}
