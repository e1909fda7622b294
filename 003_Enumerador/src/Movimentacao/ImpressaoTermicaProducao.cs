/*
 * Sets the print size for thermal production tickets, from small (0) up to giant (3).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum ImpressaoTermicaProducao : int
	{
		[Description("Pequeno")]
		Pequeno = 0,
		[Description("Médio")]
		Medio,
		[Description("Grande")]
		Grande,
		[Description("Gigante")]
		Gigante
    }
}
