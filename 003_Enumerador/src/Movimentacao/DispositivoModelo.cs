/*
 * Sets a device's role: barcode reading (0) or order slip printing (1).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum DispositivoModelo : int
	{
		[Description("Leitura por Código de Barras")]
		LeituraPorCodigoDeBarras = 0,
		[Description("Impressão comanda")]
		ImpressaoComanda = 1,
	}
}
