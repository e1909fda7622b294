/*
 * Declares an internal class with no members.
 */
namespace ViewModels.Movimentacao
{
  class CupomViewModel
  {
  }
}
