/*
 * Carries a byte Id, a name and a flag for whether it is open.
 */
namespace ViewModels.Gerencia
{
    public class AplicativoViewModel
    {
        public byte Id { get; set; }
        public string Nome { get; set; }
        public bool Aberto { get; set; }
    }
}
