using System.ComponentModel;

namespace Enumerador.Fiscal
{
	/// <summary>
	/// Document situations numbered 0 to 8, in the same order as the SPED SituacaoDocto enum. The
	/// two therefore convert by integer cast; for example, 4 is the denied-document state in both.
	/// </summary>
	public enum SituacaoDocumento
	{
        [Description("Documento regular")]
        DocumentoRegular = 0,

        /// <summary>
        /// Member Saida carries the extemporaneous regular document text at value 1. This matches
        /// ExtempRegular in SituacaoDocto.
        /// </summary>
        [Description("Documento regular extemporâneo")]
        Saida = 1,

        [Description("Documento cancelado")]
        DocumentCancelado = 2,

        [Description("Documento cancelado extemporâneo")]
        DocumentoCanceladoExtemporaneo = 3,

        [Description("NFe ou CT-e denegada")]
        NFeouCTeDenegada = 4,

        [Description("NFe ou CT-e Numeração inutilizada")]
        NFeouCTeNumeracaoInutilizada = 5,

        [Description("Documento Fiscal Complementar")]
        DocumentoFiscalComplementar = 6,

        [Description("Documento Fiscal Complementar extemporâneo")]
        DocumentoFiscalComplementarExtemporaneo = 7,

        [Description("Documento Fiscal emitido com base em Regime Especial ou Norma Específica")]
        DocumentoFiscalEmitidocomBaseEmRegimeEspecialouNormaEspecifica = 8
	}
}
