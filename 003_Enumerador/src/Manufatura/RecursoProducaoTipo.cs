/*
 * Classifies a production resource as labour (0), machine (1) or other (2).
 */
using System.ComponentModel;

namespace Enumerador.Manufatura
{
	public enum RecursoProducaoTipo : int
	{
		[Description("Mão de Obra")]
		MaoDeObra = 0,
		[Description("Máquina")]
		Maquina,
		[Description("Outros")]
		Outros
	}
}
