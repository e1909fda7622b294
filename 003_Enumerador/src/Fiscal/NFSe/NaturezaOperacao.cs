using System.ComponentModel;
namespace Enumerador.Fiscal.NFSe
{
	/// <summary>
	/// Service operation natures numbered 1 to 9 in listed order, each with Description text; 0 has
	/// no name. The numbers are independent of Exigibilidade: Isencao is 3 in both, but the
	/// suspension codes are 5 and 6 here and 6 and 7 there.
	/// </summary>
	public enum NaturezaOperacao
	{
        [Description("Tributação no Município")]
        Tributacao_no_municipio = 1,

        [Description("Tributação Fora do Município")]
        Tributacao_fora_do_municipio = 2,

        [Description("Isenção")]
        Isencao = 3,

        [Description("Imune")]
        Imune = 4,

        [Description("Exibilidade Suspensa por Decisão Municipal")]
        Exibilidade_suspensa_por_decisao_municipal = 5,

        [Description("Exibilidade suspensa por procedimento administrativo")]
        Exibilidade_suspensa_por_procedimento_administrativo = 6,

        [Description("Simples Nacional (Dentro Estado)")]
        Simples_nacional_dentro_estado = 7,

        [Description("Simples Nacional (Fora Estado)")]
        Simples_nacional_fora_estado = 8,

        [Description("Tributação no Município sem Retenção")]
        Tributacao_no_municipio_sem_retencao = 9
    }
}
