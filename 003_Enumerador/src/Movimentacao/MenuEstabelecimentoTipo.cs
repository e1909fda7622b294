/*
 * Lists the menu front ends for an establishment, valued 0 to 2 in declaration order.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum MenuEstabelecimentoTipo : int
	{
		[Description("TorritecGO")]
		TorritecGO = 0,
		[Description("Auto Atendimento")]
		AutoAtendimento,
        [Description("iCard")]
        iCard
    }
}
