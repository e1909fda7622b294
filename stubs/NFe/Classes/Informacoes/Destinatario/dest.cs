// Stand-in for NFe.Classes.Informacoes.Destinatario.dest of the NF-e class library (not served by
// any package registry): the recipient group, with the members this program reads.
namespace NFe.Classes.Informacoes.Destinatario
{
    public class dest
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
    }
}
