namespace Enumerador.Fiscal.SPED
{
	/// <summary>
	/// Nine states numbered 0 to 8 by position. Inserting a member shifts every later value.
	/// </summary>
	public enum SituacaoDocto
	{
		Regular,
		ExtempRegular,
		Cancelado,
		CanceladoExtemp,
		DoctoDenegado,
		DoctoNumInutilizada,
		FiscalCompl,
		ExtempCompl,
		RegimeEspecNEsp
	}
}
