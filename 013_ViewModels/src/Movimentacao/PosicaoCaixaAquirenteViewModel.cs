namespace ViewModels.Movimentacao
{
    /// <summary>
    /// Card acquirer total of a register: gross value, fee rate and fee value.
    /// </summary>
    public class PosicaoCaixaAquirenteViewModel
    {
        public string AdquirenteNome { get; set; }
        public decimal Valor { get; set; }
        public decimal Taxa { get; set; }
        public decimal TaxaValor { get; set; }
    }
}
