/*
 * Classifies a lead as commercial, contract or implantation, with explicit values 0, 1 and 2.
 */
using System.ComponentModel;

namespace Enumerador.Gerencia
{
	public enum LeadTipo : int
	{
		[Description("Comercial")]
		Comercial = 0,
		[Description("Contrato")]
		Contrato = 1,
		[Description("Implantação")]
		Implantacao = 2,
	}
}
