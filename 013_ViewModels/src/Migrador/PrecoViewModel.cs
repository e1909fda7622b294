/*
 * Pairs a byte price ID with a price name.
 */
namespace ViewModels.Migrador
{
    public class PrecoViewModel
    {
        public byte Id { get; set; }
        public string Nome { get; set; }
    }
}
