/*
 * Sets the field separator for count data: semicolon (0), pipe (1) or space (2), as each
 * Description shows.
 */
using System.ComponentModel;

namespace Enumerador.Movimentacao
{
	public enum IntegracaoContagemSeparador : int
	{
		[Description("Ponto e Vírgula (;)")]
		PontoEVirgula = 0,
		[Description("Pipe (|)")]
		Pipe = 1,
        [Description("Espaço ( )")]
        Espaco = 2,
    }
}
