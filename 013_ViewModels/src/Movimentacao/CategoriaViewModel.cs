/*
 * Minimal category shape with an integer ID and a name.
 */
using Enumerador;
using Enumerador.Movimentacao;

namespace ViewModels.Movimentacao
{
  public class CategoriaViewModel
  {
    public int ID { get; set; }
    public string Nome { get; set; }
  }
}
