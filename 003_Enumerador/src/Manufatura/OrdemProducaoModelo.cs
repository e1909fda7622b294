/*
 * Chooses how a production order handles output: normal, post-production, or spreading loss and
 * gain over the products, optionally only in production or processing.
 */
using System.ComponentModel;

namespace Enumerador.Manufatura
{
	public enum OrdemProducaoModelo
	{
		[Description("Normal")]
		Normal = 0,
		/// <summary>
		/// PorProducao is 1 and displays "Pós Produção"; the three apportioning members follow at
		/// 2, 3 and 4.
		/// </summary>
		[Description("Pós Produção")]
		PorProducao,
		[Description("Ratear Perda/Ganho entre os Produtos")]
		RatearPerdaGanhoEntreOsProdutos,
        [Description("Ratear Perda/Ganho entre os Produtos somente na Produção")]
        RatearPerdaGanhoEntreOsProdutosProducao,
        [Description("Ratear Perda/Ganho entre os Produtos somente no Beneficiamento")]
        RatearPerdaGanhoEntreOsProdutosBeneficiamento,
    }
}
