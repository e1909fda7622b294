/*
 * Filter for the cash closing report: company, date range, establishment, register and user ID
 * lists each held in one string, plus the Periodo and MostrarPor byte options.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace ViewModels.Movimentacao
{
  public class CaixaFechamentoRelatorioFiltroViewModel
  {
    public int EmpresaId { get; set; }

    public DateTime Inicio { get; set; }

    public DateTime Fim { get; set; }

    public string EstabelecimentoIDs { get; set; }

    public string FrenteCaixaIDs { get; set; }

    public string UsuarioIDs { get; set; }

    public byte Periodo { get; set; }

    public byte MostrarPor { get; set; }

  }
}
