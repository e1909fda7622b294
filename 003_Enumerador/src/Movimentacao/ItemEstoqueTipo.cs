/*
 * Sets how item stock is routed: output sector (0), printing environment (1), or output sector
 * with child write-off (2).
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum ItemEstoqueTipo : int
	{
		[Description("Setor de saída")]
		Setor_Saida = 0,
		[Description("Impressão e ambiente")]
		Impressao_Ambiente = 1,
        [Description("Setor de saída/Baixa Filho")]
        Setor_Saida_Baixa_Filho = 2,
    }
}
