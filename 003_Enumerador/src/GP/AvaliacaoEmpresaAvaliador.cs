using System.ComponentModel;

namespace Enumerador.GP
{
	/// <summary>
	/// Evaluator choices: all employees at 0, the default, then departments at 1, roles at 2 and a
	/// selected list at 3.
	/// </summary>
	public enum AvaliacaoEmpresaAvaliador
	{
        [Description("Todos os Colaboradores")]
        TodosColaboradores = 0,

        [Description("Departamentos")]
        Departamentos = 1,

        [Description("Cargos")]
        Cargos = 2,

        [Description("Selecionar Colaboradores")]
        SelecionarColaboradores = 3
	}
}
