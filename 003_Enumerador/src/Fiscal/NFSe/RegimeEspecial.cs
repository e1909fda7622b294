using System.ComponentModel;

namespace Enumerador.Fiscal.NFSe
{
	/// <summary>
	/// Special tax regimes numbered 0 to 9, each with Description text. Nenhum is at 0, so a field
	/// left at its default reads as no special regime.
	/// </summary>
	public enum RegimeEspecial
	{
        [Description("Nenhum")]
        Nenhum = 0,

        [Description("Microempresa municipal")]
        Microempresa_municipal = 1,

        [Description("Estimativa")]
        Estimativa = 2,

        [Description("Sociedade de Profissionais")]
        Sociendade_de_profissionais = 3,

        [Description("Cooperativa")]
        Cooperativa = 4,

        /// <summary>
        /// The description adds the abbreviation MEI, which the member name leaves out. The next
        /// member likewise adds ME EPP.
        /// </summary>
        [Description("Microempresário Individual (MEI)")]
        Microempresario_individual = 5,

        [Description("Microempresário e Empresa de Pequeno Porte (ME EPP)")]
        Microempresario_e_empresa_de_pequeno_porte = 6,

        [Description("Lucro Real")]
        Lucro_real = 7,

        [Description("Lucro Presumido")]
        Lucro_presumido = 8,

        [Description("Simples Nacional")]
        Simples_nacional = 9
	}
}
