/*
 * Carries the parameters for applying a coupon: establishment, code, timestamp, customer,
 * neighbourhood, order total, freight, and the company and establishment hashes.
 */
using System;

namespace ViewModels.Movimentacao
{
  public class CupomParametrosViewModel
  {
    public long EstabelecimentoId { get; set; }
    public string Cupom { get; set; }
    public DateTime DataHora { get; set; }
    public long PessoaId { get; set; }
    public string Bairro { get; set; }
    public decimal Total { get; set; }
    public decimal Frete { get; set; }
    public string EmpresaHash { get; set; }
    public string EstabelecimentoHash { get; set; }
  }
}
