/*
 * Carries a regime code and three tax-contributor flags, with no logic.
 */
namespace ViewModels.Cadastro
{
    public class EstabelecimentoHistoricoAtualViewModel
    {
        public byte Regime { get; set; }
        public bool ContribuinteICMS { get; set; }
        public bool ContribuinteIPI { get; set; }
        public bool ContribuinteISS { get; set; }
    }
}
