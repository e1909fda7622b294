using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Exemption reasons whose values match the number that opens each description, e.g. "10 –
	/// Deficiente Condutor" is 10. Nenhum is 0 and has no number in its text.
	/// </summary>
	public enum MotivoDesoneracao
	{
		[Description("Nenhum")]
		Nenhum = 0,
		[Description("1 – Táxi")]
		Taxi = 1,
		/// <summary>
		/// Values jump from 1 to 3 and later from 12 to 16 and then 90. Casting 2 or 13 yields an
		/// unnamed value that Enum.IsDefined rejects.
		/// </summary>
		[Description("3 – Produtor Agropecuário")]
		ProdutorAgropecuario = 3,
		[Description("4 – Frotista/Locadora")]
		FrotistaLocadora = 4,
		[Description("5 – Diplomático/Consular")]
		DiplomáticoConsular = 5,
		[Description("6 – Utilitários e Motocicletas da Amazônia Ocidental e Áreas de Livre Comércio (Resolução 714/88 e 790/94 – CONTRAN e suas alterações)")]
		UtilitariosMotocicletasOcidental = 6,
		[Description("7 – SUFRAMA")]
		SUFRAMA = 7,
		[Description("8 – Venda a Órgãos Públicos")]
		VendaOrgaosPublicos = 8,
		[Description("9 – outros")]
		outros = 9,
		[Description("10 – Deficiente Condutor (Convênio ICMS 38/12)")]
		DeficienteCondutor = 10,
		[Description("11 – Deficiente Não Condutor (Convênio ICMS 38/12)")]
		DeficienteNaoCondutor = 11,
		[Description("12 – Órgão de fomento e desenvolvimento agropecuário")]
		OrgaoFomentoDesenvolvimentoAgropecuário = 12,
		[Description("16 – Olimpíadas Rio 2016")]
		OlimpiadasRio2016 = 16,
		[Description("90 – Solicitado pelo Fisco")]
		SolicitadoPeloFisco = 90
	}

}
