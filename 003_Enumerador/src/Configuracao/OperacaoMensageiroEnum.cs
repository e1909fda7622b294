using System.ComponentModel;

namespace Enumerador.Configuracao
{
    /// <summary>
    /// Routing keys of the sync messages (the member name is the key the tills dispatch on).
    /// </summary>
    public enum OperacaoMensageiroEnum
    {
        [Description("Atualizar estoque do produto")]
        produtoatualizarestoque = 0,
    }
}
