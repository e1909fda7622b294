/*
 * Lists how a production order's lot code is formed: by sequence, or by date combined with time,
 * responsible code or product identifier.
 */
using System.ComponentModel;

namespace Enumerador.Manufatura
{
	public enum OrdemProducaoLote : int
	{
		/// <summary>
		/// Sequencial is 0, and the next three members count up to HoraDiaMesAno at 3.
		/// </summary>
		[Description("Sequencial")]
		Sequencial = 0,
		[Description("Dia e Mês e Ano")]
		DiaMesAno,
		[Description("Código do responsável + Dia e Mês e Ano")]
		CodigoResponsavelDiaMesAno,
		[Description("Hora e Dia e Mês e Ano")]
		HoraDiaMesAno,
		[Description("Hora e Minuto e Dia e Mês e Ano")]
		HoraMinutoDiaMesAno = 3,
        [Description("Identificador do produto + sequencial + ano")]
        IdentificadorProdutoSequencialAno
    }
}
