/*
 * Lists license kinds: lifetime at 0, period at 1 and 2 (the second by representative), then
 * per-use, yearly and monthly at 3 to 5.
 */
using System.ComponentModel;

namespace Enumerador.Gerencia
{
	public enum TipoLicenca : int
	{
		[Description("Normal - Vitalício")]
		Normal = 0,
		[Description("Período")]
		Periodo = 1,
		[Description("Período (Representante)")]
		PeriodoPorRepresentante = 2,
		[Description("Por Uso")]
		PorUso = 3,
		[Description("Anual")]
		Anual = 4,
		[Description("Mensal")]
		Mensal = 5,
	}
}
