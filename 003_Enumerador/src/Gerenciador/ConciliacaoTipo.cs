/*
 * Holds the reconciliation sources; its single member is 0, the enum's default.
 */
using System.ComponentModel;

namespace Enumerador.Gerenciador
{
	public enum ConciliacaoTipo : int
	{
		[Description("Ifood")]
		Ifood = 0,
	}
}
