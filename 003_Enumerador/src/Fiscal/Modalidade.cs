using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Four base-value modes numbered 0 to 3. The descriptions mark which are percentages, as in
	/// "Margem Valor Agregado (%)", and which are amounts.
	/// </summary>
	public enum Modalidade
	{
        [Description("Margem Valor Agregado (%)")]
        MargemValorAgregado = 0,

        [Description("Pauta (Valor)")]
        PautaValor = 1,

        [Description("Preço Tabelado Máx. (valor)")]
        PrecoTabeladoMaxValor = 2,

        [Description("Valor da operação")]
        ValorDaOperacao = 3,
	}
}
