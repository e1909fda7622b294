namespace Enumerador.Fiscal.SPED
{
	/// <summary>
	/// By declaration order, Sim is 0 and Nao is 1, so a field left at its default reads Sim.
	/// </summary>
	public enum MovimentacaoFisica
	{
		Sim,
		Nao
	}
}
