/*
 * Chooses the field that sorts order lists: expected delivery (0), code, party, status or issue
 * date (4).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum EncomendaOrdernarFiltro : int
	{
		[Description("Previsão Entrega")]
		PrevisaoEntrega = 0,
		[Description("Código")]
		Codigo,
		[Description("Participante")]
		Participante,
		[Description("Situação")]
		Situacao,
		[Description("Emissão")]
		Emissao
	}
}
