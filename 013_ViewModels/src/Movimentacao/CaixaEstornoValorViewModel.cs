/*
 * Display row with a payment method name, amount, emission date and code; Total is shown with "N"
 * and Emissao as day/month/year.
 */
using Enumerador.Movimentacao;
using System;

namespace ViewModels.Movimentacao
{
  public class CaixaEstornoValorViewModel
  {
    public string FormaPagamentoNome { get; set; }
    public decimal Total { get; set; }
    public DateTime Emissao { get; set; }
    public string Codigo { get; set; }
    public string TotalFormatado { get { return this.Total.ToString("N"); } }
    public string EmissaoFormatado { get { return this.Emissao.ToString("dd/MM/yyyy"); } }
  }
}
