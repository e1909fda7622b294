namespace ViewModels.dbo
{
    /// <summary>A name and the sales total that belongs to it.</summary>
    public class MeuLanroViaPorValorViewModel
    {
        public string Nome { get; set; }
        public decimal? Valor { get; set; }
    }
}
