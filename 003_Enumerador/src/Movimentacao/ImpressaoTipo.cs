/*
 * Lists production printing modes, from simple by device and standard by product to complete,
 * default variants, tickets and none, with each value written out.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum ImpressaoTipo : int
	{
		[Description("Produção Simples (Pelo dispositivo)")]
		Producao_simples_pelo_dispositivo = 0,
		[Description("Produção Padrão (Pelo produto)")]
		Producao_Padrao_Pelo_produto = 1,
		[Description("Produção Completa")]
		Producao_Completa = 2,
		/// <summary>
		/// The Default variants sit apart from their bases: standard is 1 with its default at 3,
		/// complete is 2 with its default at 4.
		/// </summary>
		[Description("Produção Padrão/Default")]
		Producao_Padrao_Default = 3,
        [Description("Produção Completa/Default")]
        Producao_Completa_Default = 4,
        [Description("Ticket")]
        Ticket = 5,
        [Description("Produção Completa (Montagem/Kit sem produto principal)")]
        Producao_Completa_Montagem_kit_Sem_Produto_Principal = 6,
        [Description("Nenhum")]
        Nenhum = 7,
        [Description("Produção Completa (Destacando itens da montagem caso esteja em ambiente diferente)")]
        Producao_Completa_Destacando_Itens_Montagem_Ambiente_Diferente = 8,
        [Description("Ticket (Imprime separado os produtos)")]
        Ticket_Imprime_Separado_Os_Produtos = 9,
    }
}
