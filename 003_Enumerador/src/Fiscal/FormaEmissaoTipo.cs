using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Emission forms numbered 1 to 9, each with Description text. No member is 0, so a field left
	/// at its default holds a value with no named member.
	/// </summary>
	public enum FormaEmissaoTipo
	{
		[Description("Normal")]
		Normal = 1,
		[Description("Contingência")]
		Contingencia = 2,
		[Description("SCAN")]
		SCAN = 3,
		[Description("DPEC")]
		DPEC = 4,
		[Description("FSDA")]
		FSDA = 5,
		[Description("SVCAN")]
		SVCAN = 6,
		[Description("SVCRS")]
		SVCRS = 7,
		[Description("SVCSP")]
		SVCSP = 8,
		[Description("OffLine")]
		OffLine = 9
	}
}
