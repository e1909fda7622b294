/*
 * Holds a payment method's opening, received and reported amounts. SaldoFormatado shows opening
 * plus received, e.g. 100 and 250.5 give "350.50", and ValorInformado takes no part in it.
 */
using Enumerador.Movimentacao;

namespace ViewModels.Movimentacao
{
  public class CaixaValorViewModel
  {
    public int FormaPagamentoID { get; set; }
    public string FormaPagamentoNome { get; set; }
    public decimal ValorInicial { get; set; }
    public decimal ValorRecebido { get; set; }
    public decimal ValorInformado { get; set; }
    public string ValorInicialFormatado { get { return this.ValorInicial.ToString("N"); } }
    public string ValorRecebidoFormatado { get { return this.ValorRecebido.ToString("N"); } }
    public string SaldoFormatado { get { return (this.ValorInicial + this.ValorRecebido).ToString("N"); } }
  }
}
