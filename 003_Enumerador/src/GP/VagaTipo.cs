using System.ComponentModel;

namespace Enumerador.GP
{
	/// <summary>
	/// Job opening types: Estagiario at 0, the default, CLT at 1 and PJ at 2.
	/// </summary>
	public enum VagaTipo
	{
        [Description("Estagiário")]
        Estagiario = 0,

        [Description("CLT")]
        CLT = 1,

        [Description("PJ")]
        PJ = 2
	}
}
