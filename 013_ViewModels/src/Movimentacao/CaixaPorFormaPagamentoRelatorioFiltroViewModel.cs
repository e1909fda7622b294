/*
 * Filter for the cash report by payment method: company, date range, establishment and register ID
 * lists held as strings, plus Situacao and CaixaRecalculado byte options.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Movimentacao
{
  public class CaixaPorFormaPagamentoRelatorioFiltroViewModel
  {
    public int EmpresaId { get; set; }

    public DateTime Inicio { get; set; }

    public DateTime Fim { get; set; }

    public string EstabelecimentoIDs { get; set; }

    public string FrenteCaixaIDs { get; set; }

    public byte Situacao { get; set; }
    public byte CaixaRecalculado { get; set; }

  }
}
