/*
 * Lists the channels a lead task is carried out through, numbered 0 to 3 in declaration order.
 */
using System.ComponentModel;

namespace Enumerador.Gerencia
{
	public enum LeadTarefaTipo : int
	{
		[Description("Ligação")]
		Ligacao = 0,
		[Description("Reunião Online")]
		ReuniaoOnline,
		[Description("Reunião Presencial")]
		ReuniaoPresencial,
		[Description("Whatsapp")]
		Whatsapp
	}
}
