using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Four tribute species numbered 1 to 4, each with Description text. 0 is unnamed, so the
	/// default value holds no member.
	/// </summary>
	public enum TributoEspecie
	{
        [Description("Imposto")]
        Imposto = 1,

        [Description("Taxa")]
        Taxa = 2,

        [Description("Contribuição de Melhoria")]
        ContribuicaoMelhoria = 3,

        [Description("Contribuição Especial")]
        ContribuicaoEspecial = 4
	}
}
