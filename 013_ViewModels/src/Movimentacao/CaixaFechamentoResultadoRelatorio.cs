/*
 * Shapes the cash closing report as five parallel breakdowns (days, establishments, registers,
 * modalities, payment methods) at the top level. Each day repeats four of those breakdowns for
 * that date and adds totals computed from them. Every breakdown row carries its own Dia,
 * establishment and Valor, so the same data can be grouped by date or by establishment. Totals and
 * formatted text are recomputed on each read and are never stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ViewModels.Movimentacao
{
  public class CaixaFechamentoResultadoRelatorio
  {
    /// <summary>
    /// Lists start empty so a report with no rows can be rendered without null checks.
    /// </summary>
    public CaixaFechamentoResultadoRelatorio()
    {
      this.Dias = new List<CaixaFechamentoRelatorioRetornoDiaViewModel>();
      this.Estabelecimentos = new List<CaixaFechamentoRelatorioRetornoEstabelecimentoViewModel>();
      this.FrenteCaixas = new List<CaixaFechamentoRelatorioRetornoFrenteCaixaViewModel>();
      this.Modalidades = new List<CaixaFechamentoRelatorioRetornoModalidadeViewModel>();
      this.FormaPagamentos = new List<CaixaFechamentoRelatorioRetornoFormaPagamentoViewModel>();
    }
    public List<CaixaFechamentoRelatorioRetornoDiaViewModel> Dias { get; set; }
    public List<CaixaFechamentoRelatorioRetornoEstabelecimentoViewModel> Estabelecimentos { get; set; }
    public List<CaixaFechamentoRelatorioRetornoFrenteCaixaViewModel> FrenteCaixas { get; set; }
    public List<CaixaFechamentoRelatorioRetornoModalidadeViewModel> Modalidades { get; set; }
    public List<CaixaFechamentoRelatorioRetornoFormaPagamentoViewModel> FormaPagamentos { get; set; }
  }

  public class CaixaFechamentoRelatorioRetornoDiaViewModel
  {
    public DateTime Dia { get; set; }

    /// <summary>
    /// These lists must stay non-null, because the Total getters call Sum on them and Sum throws on
    /// a null source.
    /// </summary>
    public CaixaFechamentoRelatorioRetornoDiaViewModel()
    {
      this.Estabelecimentos = new List<CaixaFechamentoRelatorioRetornoEstabelecimentoViewModel>();
      this.FrenteCaixas = new List<CaixaFechamentoRelatorioRetornoFrenteCaixaViewModel>();
      this.Modalidades = new List<CaixaFechamentoRelatorioRetornoModalidadeViewModel>();
      this.FormaPagamentos = new List<CaixaFechamentoRelatorioRetornoFormaPagamentoViewModel>();
    }
    /// <summary>
    /// Uses the current culture's short date pattern, so the text differs by server culture.
    /// </summary>
    public string DiaFormatado { get { return this.Dia.ToShortDateString(); } }
    public List<CaixaFechamentoRelatorioRetornoEstabelecimentoViewModel> Estabelecimentos { get; set; }
    public List<CaixaFechamentoRelatorioRetornoFrenteCaixaViewModel> FrenteCaixas { get; set; }
    public List<CaixaFechamentoRelatorioRetornoModalidadeViewModel> Modalidades { get; set; }
    public List<CaixaFechamentoRelatorioRetornoFormaPagamentoViewModel> FormaPagamentos { get; set; }

    /// <summary>
    /// An empty list sums to 0; e.g. establishment rows of 100.00 and 50.25 give 150.25, shown as
    /// "150.25" under an en-US culture.
    /// </summary>
    public decimal TotalEstabelecimento { get { return Estabelecimentos.Sum(s => s.Valor); } }
    public string TotalEstabelecimentoFormatado { get { return this.TotalEstabelecimento.ToString("N"); } }
    /// <summary>
    /// The four totals are independent sums over separate lists, so they match only if the rows
    /// that fill them cover the same amounts.
    /// </summary>
    public decimal TotalFrenteCaixa { get { return FrenteCaixas.Sum(s => s.Valor); } }
    public string TotalFrenteCaixaFormatado { get { return this.TotalFrenteCaixa.ToString("N"); } }
    public decimal TotalModalidade { get { return Modalidades.Sum(s => s.Valor); } }
    public string TotalModalidadeFormatado { get { return this.TotalModalidade.ToString("N"); } }
    public decimal TotalFormaPagamento { get { return FormaPagamentos.Sum(s => s.Valor); } }
    public string TotalFormaPagamentoFormatado { get { return this.TotalFormaPagamento.ToString("N"); } }

  }

  public class CaixaFechamentoRelatorioRetornoEstabelecimentoViewModel
  {
    public DateTime Dia { get; set; }
    public long EstabelecimentoID { get; set; }
    public string EstabelecimentoNome { get; set; }
    public decimal Valor { get; set; }
    public string ValorFormatado { get { return this.Valor.ToString("N"); } }
  }

  public class CaixaFechamentoRelatorioRetornoFrenteCaixaViewModel
  {
    public DateTime Dia { get; set; }
    public long EstabelecimentoID { get; set; }
    public string EstabelecimentoNome { get; set; }
    public string FrenteCaixaNome { get; set; }
    public decimal Valor { get; set; }
    public string ValorFormatado { get { return this.Valor.ToString("N"); } }

  }

  public class CaixaFechamentoRelatorioRetornoModalidadeViewModel
  {
    public DateTime Dia { get; set; }
    public long EstabelecimentoID { get; set; }
    public string EstabelecimentoNome { get; set; }
    /// <summary>
    /// Modalidade is a raw byte code, with no name lookup in this class.
    /// </summary>
    public byte Modalidade { get; set; }
    public decimal Valor { get; set; }
    public string ValorFormatado { get { return this.Valor.ToString("N"); } }
  }

  public class CaixaFechamentoRelatorioRetornoFormaPagamentoViewModel
  {
    public DateTime Dia { get; set; }
    public long EstabelecimentoID { get; set; }
    public string EstabelecimentoNome { get; set; }
    public int FormaPagamentoID { get; set; }
    public string FormaPagamentoNome { get; set; }
    public decimal Valor { get; set; }
    public string ValorFormatado { get { return this.Valor.ToString("N"); } }

  }
}
