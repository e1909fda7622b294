/*
 * Wraps a single integer value, Existe, in a class of its own.
 */
namespace ViewModels.PDV
{
    public class InstalacaoBancoExisteViewModel
    {
        public int Existe { get; set; }
    }
}
