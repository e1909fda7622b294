using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Tax types numbered 1 to 11, each with Description text. 0 has no member.
	/// </summary>
	public enum TributoTipo
	{
        [Description("ICMS")]
        ICMS = 1,

        [Description("IPI")]
        IPI = 2,

        [Description("PIS")]
        PIS = 3,

        [Description("COFINS")]
        COFINS = 4,

        [Description("ISS")]
        ISS = 5,

        [Description("IR")]
        IR = 6,

        [Description("INSS")]
        INSS = 7,

        [Description("CSLL")]
        CSLL = 8,

        /// <summary>
        /// The Saída variants at 9, 10 and 11 are separate members from PIS, COFINS and IPI at 3, 4
        /// and 2.
        /// </summary>
        [Description("PIS Saída")]
        PISSaida = 9,

        [Description("COFINS Saída")]
        COFINSSaida = 10,

        [Description("IPI Saída")]
        IPISaida = 11
	}
}
