using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Tax periods from Mensal at 1 to Anual at 4, ordered by increasing length. 0 is unnamed.
	/// </summary>
	public enum TributoCompetencia
	{
        [Description("Mensal")]
        Mensal = 1,

        [Description("Trimestral")]
        Trimestral = 2,

        [Description("Semestral")]
        Semestral = 3,

        [Description("Anual")]
        Anual = 4
	}
}
