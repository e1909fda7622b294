using System.ComponentModel;

namespace Enumerador.Gerencia
{
    /// <summary>
    /// Two segments: FoodService at 0, the default, and Varejo at 1.
    /// </summary>
    public enum LeadSegmento
    {
        [Description("Food Service")]
        FoodService = 0,

        [Description("Varejo ")]
        Varejo = 1
    }
}
