namespace Enumerador.Fiscal.SPED
{
	/// <summary>
	/// No explicit values are given, so EmissaoPropria is 0 and Terceiros is 1. Reordering the
	/// members swaps them.
	/// </summary>
	public enum Emitente
	{
		EmissaoPropria,
		Terceiros
	}
}
