// Stand-in for NFe.Classes.Informacoes.Observacoes.infAdic of the NF-e class library (not served by
// any package registry): the additional information texts this program reads.
namespace NFe.Classes.Informacoes.Observacoes
{
    public class infAdic
    {
        public string infAdFisco { get; set; }
        public string infCpl { get; set; }
    }
}
