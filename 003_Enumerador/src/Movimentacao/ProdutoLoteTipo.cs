/*
 * Lists the attributes products can be selected by in a batch, from section (0) through brand, tax
 * group, NCM and CEST to establishment (10).
 */
using System.ComponentModel;


namespace Enumerador.Movimentacao
{
	public enum ProdutoLoteTipo : int
	{
		[Description("Seção")]
		Secao = 0,
		[Description("Categoria")]
		Categoria = 1,
		[Description("Marca")]
		Marca = 2,
		[Description("Grupo Tributação")]
		GrupoTributacao = 3,
		[Description("NCM")]
		NCM = 4,
		[Description("Cest")]
		Cest = 5,
		[Description("Setor")]
		Setor = 6,
		[Description("Impressora")]
		Impressora = 7,
		[Description("Produto Comissionado")]
		ProdutoComissionado = 8,
		/// <summary>
		/// Every value is written out, so the list runs from 0 to 10 without gaps.
		/// </summary>
		[Description("Não Fracionado")]
		NaoFracionado = 9,
		[Description("Estabelecimento")]
		Estabelecimento = 10
	}
}
