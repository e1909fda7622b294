using System.ComponentModel;

namespace Enumerador.Movimentacao
{
    /// <summary>
    /// Preco.Tipo: a price table of its own or one created for a contract.
    /// </summary>
    public enum PrecoTipo
    {
        [Description("Normal")] Normal = 0,
        [Description("Contrato")] Contrato = 1,
    }
}
