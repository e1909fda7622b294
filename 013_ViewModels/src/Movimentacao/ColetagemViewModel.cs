/*
 * Describes one collection run with its period, responsible person, final item and totals. Dates
 * are shown as day/month/year with hour and minute. An open run has a null Fim, which is shown as
 * an empty string. SituacaoNome turns the stored byte into the description that GenericEnum gives
 * for ColetagemSituacao.
 */
using System;
using Enumerador;
using Enumerador.Financeiro;
using Enumerador.Movimentacao;

namespace ViewModels.Movimentacao
{
  public class ColetagemViewModel
  {
    public int ID { get; set; }
    public Guid GUID { get; set; }
    public DateTime Inclusao { get; set; }
    public DateTime Edicao { get; set; }
    public int EmpresaID { get; set; }
    public long EstabelecimentoID { get; set; }
    public string InclusaoFormatado { get { return this.Inclusao.ToString("dd/MM/yyyy HH:mm"); } }
    public DateTime Inicio { get; set; }
    public DateTime? Fim { get; set; }
    public string InicioFormatado { get { return this.Inicio.ToString("dd/MM/yyyy HH:mm"); } }
    public string FimFormatado
    {
      get
      {
        // A null Fim returns an empty string so the view can show a blank cell instead of a date.
        if (!this.Fim.HasValue)
          return "";
        else
          return this.Fim.Value.ToString("dd/MM/yyyy HH:mm");
      }
    }
    public long ResponsavelID { get; set; }
    public string Responsavel { get; set; }
    public string Nome { get; set; }
    public long ItemFinalID { get; set; }
    public string ItemFinal { get; set; }
    public byte Situacao { get; set; }
    /// <summary>
    /// Computed on each read from the current Situacao byte, never stored.
    /// </summary>
    public string SituacaoNome { get { return GenericEnum<ColetagemSituacao>.GetDescription(Situacao); } }
    public decimal ValorTotal { get; set; }
    public decimal QuantidadeTotal { get; set; }
    public string Estabelecimento { get; set; }
    public bool Finalizado { get; set; }
  }
}
