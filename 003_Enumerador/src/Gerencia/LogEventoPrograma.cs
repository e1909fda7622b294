/*
 * Names the program that raised a logged event, with explicit values 0 to 2.
 */
using System.ComponentModel;

namespace Enumerador.Gerencia
{
	public enum LogEventoPrograma : int
	{
		[Description("API")]
		API = 0,
		[Description("Monitor")]
		Monitor = 1,
		[Description("IPOS - Mobile")]
		IPOSMobile = 2,
	}
}
