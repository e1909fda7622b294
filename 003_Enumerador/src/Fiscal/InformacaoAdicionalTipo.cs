using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Two audiences for additional information, numbered 1 and 2. 0 has no named member.
	/// </summary>
	public enum InformacaoAdicionalTipo
	{
        [Description("Informações ao Fisco")]
        InformacoesAoFisco = 1,

        [Description("Informações ao contribuinte")]
        InformacoesAoContribuinte = 2
	}
}
