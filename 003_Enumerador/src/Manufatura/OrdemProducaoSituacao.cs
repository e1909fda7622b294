/*
 * Tracks a production order from planned through production, pause, raw material separation and
 * reversal, plus pending, confirmed, partial and released states.
 */
using System.ComponentModel;

namespace Enumerador.Manufatura
{
	public enum OrdemProducaoSituacao : int
	{
		[Description("Planejado")]
		Planejado = 0,
		[Description("Cancelado")]
		Cancelado,
		[Description("Em Produção")]
		EmProducao,
		[Description("Finalizado")]
		Finalizado,
		[Description("Pausado")]
		Pausado,
		[Description("Separação da Matéria Prima")]
		SeparacaoMateriaPrima,
		[Description("Estornado")]
		Estornado,
		/// <summary>
		/// PENDENTE takes 7 by counting on from Estornado at 6; the upper-case members run to
		/// LANCADO_PARCIAL at 11.
		/// </summary>
		[Description("Pendente")]
		PENDENTE,
		[Description("Confirmada")]
		CONFIRMADA,
		[Description("Parcial")]
		PARCIAL,
		[Description("Liberado")]
		LIBERADO,
		[Description("Lançado Parcial")]
		LANCADO_PARCIAL
	}
}
