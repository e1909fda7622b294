/*
 * Lists the kinds of client device, from web, desktop and mobile through marketplace, self-service
 * and sync tools to a Web API.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum DispositivoTipo : int
	{
		[Description("Web")]
		Web = 0,
		[Description("Desktop")]
		Desktop,
		[Description("Mobile")]
		Mobile,
		[Description("MarketPlace")]
		MarketPlace,
		[Description("Auto Atendimento - Balança")]
		AutoAtendimentoBalanca,
		[Description("Auto Atendimento")]
		AutoAtendimento,
        /// <summary>
        /// Counting on from Web at 0, Sincronizador takes 6 and SincronizadorV13 takes 9.
        /// </summary>
        [Description("Sincronizador")]
        Sincronizador,
        [Description("WebAPI")]
        WebAPI,
        [Description("iStock")]
        iStock,
        [Description("Sincronizador V13")]
        SincronizadorV13
    }
}
