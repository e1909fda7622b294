using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	/// <summary>
	/// TorritecGO is the only member, with value 0.
	/// </summary>
	public enum CupomTipo : int
	{
		[Description("TorritecGO")]
		TorritecGO = 0
	}
}
