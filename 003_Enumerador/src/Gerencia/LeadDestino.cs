using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// Lead destinations numbered 0 to 4, each with Description text. The first member, at 0, is
    /// the default value.
    /// </summary>
    public enum LeadDestino
    {
        [Description("LanroVia")]
        LanroVia = 0,

        [Description("TEF")]
        TEF = 1,

        [Description("FixPay")]
        FixPay = 2,

        [Description("Whatsapp")]
        Whatsapp = 3,

        [Description("Cupom Verde")]
        CupomVerde = 4
    }
}
