// Stand-in for NFe.Classes.Informacoes.Emitente.emit of the NF-e class library (not served by any
// package registry): the issuer group of an NF-e, with the members this program reads.
namespace NFe.Classes.Informacoes.Emitente
{
    public class emit
    {
        public string CNPJ { get; set; }
        public string CPF { get; set; }
        public string xNome { get; set; }
        public string xFant { get; set; }
        public enderEmit enderEmit { get; set; }
        public string IE { get; set; }
    }
}
