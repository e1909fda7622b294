/*
 * Returns the cash report by payment method with a flat list of payments and a list of days. Each
 * payment also holds its own per-day values and sums them on read. Lists start empty, so a result
 * with no payments or days is still safe to loop over.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.Movimentacao
{
  public class CaixaPorFormaPagamentoRelatorioRetornoPaiViewModel
  {
    public CaixaPorFormaPagamentoRelatorioRetornoPaiViewModel()
    {
      this.Pagamentos = new List<CaixaPorFormaPagamentoRelatorioRetornoViewModel>();
      this.Dias = new List<CaixaPorFormaPagamentoRelatorioRetornoDiaViewModel>();
    }

    public List<CaixaPorFormaPagamentoRelatorioRetornoViewModel> Pagamentos { get; set; }
    public List<CaixaPorFormaPagamentoRelatorioRetornoDiaViewModel> Dias { get; set; }
  }

  public class CaixaPorFormaPagamentoRelatorioRetornoViewModel
  {
    public CaixaPorFormaPagamentoRelatorioRetornoViewModel()
    {
      this.Dias = new List<CaixaPorFormaPagamentoRelatorioRetornoDiaViewModel>();
    }

    public DateTime Inicio { get; set; }
    public int FormaPagamentoID { get; set; }
    public string FormaPagamentoNome { get; set; }
    public byte FormaPagamentoTipo { get; set; }
    /// <summary>
    /// Nullable, so a payment method with no operation type keeps null rather than 0.
    /// </summary>
    public byte? FormaPagamentoOperacaoTipo { get; set; }
    public decimal ValorInformado { get; set; }
    public decimal ValorReInformado { get; set; }
    public byte Situacao { get; set; }
    public bool CaixaRecalculado { get; set; }
    public List<CaixaPorFormaPagamentoRelatorioRetornoDiaViewModel> Dias { get; set; }
    /// <summary>
    /// Recomputed from Dias on each read; an empty list gives 0, and days of 30.00 and 12.50 give
    /// 42.50.
    /// </summary>
    public decimal TotalDia { get { return Dias.Sum(s => s.Valor); } }
    public string TotalDiaFormatado
    {
      get
      {
        return this.TotalDia.ToString("N");
      }
    }
  }

  public class CaixaPorFormaPagamentoRelatorioRetornoDiaViewModel
  {
    public DateTime Dia { get; set; }
    public decimal Valor { get; set; }
    public string DiaFormatado
    {
      get
      {
        // Formatted with the current culture's short date pattern.
        return this.Dia.ToShortDateString();
      }
    }

    public string ValorFormatado
    {
      get
      {
        return this.Valor.ToString("N");
      }
    }
  }
}
