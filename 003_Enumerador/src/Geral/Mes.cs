using System.ComponentModel;

namespace Enumerador.Geral
{
	/// <summary>
	/// Months numbered 1 to 12 as DateTime.Month returns them, so casting date.Month gives the
	/// member directly; for example, 3 is Marco. No member is 0, so a field left at its default
	/// holds an unnamed value.
	/// </summary>
	public enum Mes
	{
		[Description("Janeiro")]
        Janeiro = 1,

        [Description("Fevereiro")]
        Fevereiro = 2,

        [Description("Março")]
        Marco = 3,

        [Description("Abril")]
        Abril = 4,

        [Description("Maio")]
        Maio = 5,

        [Description("Junho")]
        Junho = 6,

        [Description("Julho")]
        Julho = 7,

        [Description("Agosto")]
        Agosto = 8,

        [Description("Setembro")]
        Setembro = 9,

        [Description("Outubro")]
        Outubro = 10,

        [Description("Novembro")]
        Novembro = 11,

        [Description("Dezembro")]
        Dezembro = 12
	}
}
