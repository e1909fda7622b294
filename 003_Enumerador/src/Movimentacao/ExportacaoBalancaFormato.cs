/*
 * Sets the scale export file format: TXT (0) or CSV (1).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum ExportacaoBalancaFormato : int
	{
		[Description("TXT")]
		TXT = 0,
		[Description("CSV")]
		CSV = 1
	}
}
