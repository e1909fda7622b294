// Stand-in for ACBr.Net.Core's decimal extensions (ACBr.Net.Core.Extensions), which no package
// registry serves: only the members this program calls.
using System;

namespace ACBr.Net.Core.Extensions
{
    public static class DecimalExtensions
    {
        /// <summary>
        /// Rounds by ABNT NBR 5891: a dropped part above half goes up, below half goes down, and exactly
        /// half leaves the kept last digit even.
        /// </summary>
        public static decimal RoundABNT(this decimal valor, int casas = 2)
        {
            return Math.Round(valor, casas, MidpointRounding.ToEven);
        }
    }
}
