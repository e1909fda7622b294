/*
 * Filter for collection lists, holding dates and multi-value selections as plain strings.
 */
namespace ViewModels.Movimentacao
{
  public class ColetagemFiltroViewModel
  {
    public byte TipoPeriodo { get; set; }
    public string Inicio { get; set; }
    public string Fim { get; set; }
    public string Situacoes { get; set; }
    public string Responsaveis { get; set; }
    public string Produtos { get; set; }
  }
}
