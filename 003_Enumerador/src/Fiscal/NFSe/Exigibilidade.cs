using System.ComponentModel;

namespace Enumerador.Fiscal.NFSe
{
	/// <summary>
	/// Service-tax exigibility codes numbered 1 to 8 in listed order, each with Description text.
	/// No member is 0, so a field left at its default holds an unnamed value.
	/// </summary>
	public enum Exigibilidade
	{
        [Description("Exigível")]
        Exigivel = 1,

        [Description("Não incidência")]
        Nao_incidencia = 2,

        [Description("Isenção")]
        Isencao = 3,

        [Description("Exportação")]
        Exportacao = 4,

        [Description("Imunidade")]
        Imunidade = 5,

        [Description("Suspensa por Decisão Municipal")]
        Suspensa_por_decisao_municipal = 6,

        [Description("Suspensa por Procedimento Administrativo")]
        Suspensa_por_procedimento_administrativo = 7,

        [Description("ISS Fixo")]
        ISS_fixo = 8

    }
}
