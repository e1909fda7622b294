/*
 * Classifies an item as product (1), service (2) or asset (3), with no member at 0.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum ItemTipo : int
	{
		[Description("Produto")]
		Produto = 1,
		[Description("Serviço")]
		Servico = 2,
		[Description("Patrimônio")]
		Patrimonio = 3
	}
}
