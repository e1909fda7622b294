using System.ComponentModel;

namespace Enumerador.Cervejaria
{
    /// <summary>
    /// Where a keg (Item.Localizacao) is: at the brewery, in one of its places (BemAmbiente), or with a customer (BemPessoa).
    /// </summary>
    public enum BarrilLocalizacao
    {
        [Description("Casa")]
        Casa = 0,
        [Description("Cliente")]
        Cliente = 1,
    }
}
