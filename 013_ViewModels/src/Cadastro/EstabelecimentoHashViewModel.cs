/*
 * Pairs a name with a hash string, with no logic.
 */
namespace ViewModels.Cadastro
{
    public class EstabelecimentoHashViewModel
    {
        public string Nome { get; set; }
        public string Hash { get; set; }
    }
}
