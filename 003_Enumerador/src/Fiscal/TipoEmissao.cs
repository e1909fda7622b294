using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Same numbering as SPED Emitente, with EmissaoPropria at 0 and Terceiros at 1, here with
	/// Description text.
	/// </summary>
	public enum TipoEmissao
	{
        [Description("Emissão Própria ")]
        EmissaoPropria = 0,

        [Description("Terceiros")]
        Terceiros = 1
    }
}
