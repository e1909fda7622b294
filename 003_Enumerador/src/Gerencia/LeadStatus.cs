/*
 * Enumerates the stages of a lead, from first contact through commercial, contract and
 * implantation steps to loss or archiving, with display text in each Description.
 */
using System.ComponentModel;

namespace Enumerador.Gerencia
{
	public enum LeadStatus : int
	{
		/// <summary>
		/// Bug is 0 yet displays "Sem Contatos"; each later member counts up by one, ending with
		/// Arquivado at 19.
		/// </summary>
		[Description("Sem Contatos")]
		Bug = 0,
		[Description("Contato Realizado")]
		ContatoRealizado,
		[Description("Qualificado")]
		Qualificado,
		[Description("Apresentação")]
		Apresentacao,
		[Description("Proposta")]
		Proposta,
		[Description("Negociação")]
		Negociacao,
		[Description("Finalizado")]
		Finalizado,
		[Description("Em Andamento")]
		EmAndamento,
		[Description("Assinado")]
		Assinado,
		[Description("Gerar Financeiro")]
		GerarFinanceiro,
		[Description("Finalizado (Contrato)")]
		FinalizadoContrato,
		[Description("Configuração do ERP")]
		ConfiguracaoDoERP,
		[Description("Realizado Trei. de Cad")]
		RealizadoTreiDeCad,
		[Description("Realizado Inst. PDV")]
		RealizadoInstPDV,
		[Description("Realizado Trei. Caixa")]
		RealizadoTreiCaixa,
		[Description("LanroVia em Uso")]
		LanroViaEmUso,
		[Description("Realizado Trei. Est. Finan")]
		RealizadoTreiEstFinan,
		/// <summary>
		/// Shares the text "Finalizado" with value 6, so the Description alone cannot tell 6 from
		/// 17.
		/// </summary>
		[Description("Finalizado")]
		FinalizadoImplantacao,
		[Description("Perda")]
		Perda,
		[Description("Arquivado")]
		Arquivado,
	}
}
