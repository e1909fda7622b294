/*
 * Tracks a workload job's state, from open through outcomes and follow-up actions to three
 * numbered execution steps.
 */
using System.ComponentModel;

namespace Enumerador.Jobs
{
	public enum CargaTrabalhoSituacao : int
	{
		[Description("Aberto")]
		Aberto = 0,
		[Description("Sucesso")]
		Sucesso,
		[Description("Erro")]
		Erro,
		[Description("ZerarEstoque")]
		ZerarEstoque,
		[Description("EnviarMensageria")]
		EnviarMensageria,
		[Description("Erro e Enviado")]
		ErroEnviado,
		/// <summary>
		/// The execution steps take 6, 7 and 8, counting on from ErroEnviado at 5.
		/// </summary>
		[Description("Executando - Passo - 1")]
		Executando_Passo_1,
		[Description("Executando - Passo - 2")]
		Executando_Passo_2,
		[Description("Executando - Passo - 3")]
		Executando_Passo_3,
	}
}
