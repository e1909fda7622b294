using System.ComponentModel;

namespace Enumerador.dbo
{
    /// <summary>
    /// Role a participant search filters on (Pessoa.Cliente, Fornecedor, Transportador, Contador);
    /// 0 leaves the role unfiltered.
    /// </summary>
    public enum TipoParticipante
    {
        [Description("Cliente")] Cliente = 1,
        [Description("Fornecedor")] Fornecedor = 2,
        [Description("Transportador")] Transportador = 3,
        [Description("Contador")] Contador = 4,
    }
}
