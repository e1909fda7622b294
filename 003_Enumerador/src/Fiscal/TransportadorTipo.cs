using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Three transport identifications numbered 0 to 2, each with Description text. VeiculoReboque
	/// is the default value.
	/// </summary>
	public enum TransportadorTipo
	{
        [Description("Veículo/Reboque")]
        VeiculoReboque = 0,

        [Description("Identificação da Balsa")]
        IdentificacaoBalsa = 1,

        [Description("Identificação do Vagão")]
        IdentificacaoVagao = 2
    }
}
