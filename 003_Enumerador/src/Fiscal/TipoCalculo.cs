using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Percentual is at 0, the default, and Valor is at 1, in reais per its description.
	/// </summary>
	public enum TipoCalculo
	{
        [Description("Percentual (%)")]
        Percentual = 0,

        [Description("Valor (R$)")]
        Valor = 1
	}
}
