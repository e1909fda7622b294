using System.ComponentModel;

namespace Enumerador.Movimentacao
{
    /// <summary>
    /// Caixa.Tipo: the till in use, or the express-delivery one that may draw below its cash balance.
    /// </summary>
    public enum CaixaTipo
    {
        [Description("Em Uso")] EmUso = 0,
        [Description("Delivery Express")] DeliveryExpress = 1,
    }
}
