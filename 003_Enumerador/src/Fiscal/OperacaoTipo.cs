using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Entry, exit and an all-inclusive choice, numbered 1, 2 and 3.
	/// </summary>
	public enum OperacaoTipo
	{
        [Description("Entrada")]
        Entrada = 1,

        [Description("Saída")]
        Saida = 2,

        [Description("(Todos)")]
        Todos = 3
    }
}
