/*
 * Lists the kinds of workload a job processes, from Balanco at 0 through stock moves, collection
 * and DFe XML to Manifesto at 6.
 */
using System.ComponentModel;

namespace Enumerador.Jobs
{
	public enum CargaTrabalhoTipo : int
	{
		[Description("Balanco")]
		Balanco = 0,
		[Description("Compra")]
		Compra,
		[Description("Transferencia de Estoque")]
		TransferenciaEstoque,
		[Description("Acertp/Ajuste de Estoque")]
		AcertoAjusteEstoque,
		[Description("Coletagem")]
		Coletagem,
		[Description("DFe - XML")]
		DFeXML,
		[Description("Manifesto")]
		Manifesto,
	}
}
