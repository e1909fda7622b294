// Stand-in for NFe.Classes.Informacoes.Emitente.enderEmit of the NF-e class library (not served by
// any package registry): the issuer's address, with the members this program reads.
namespace NFe.Classes.Informacoes.Emitente
{
    public class enderEmit
    {
        public string xLgr { get; set; }
        public string nro { get; set; }
        public string xBairro { get; set; }
        public long cMun { get; set; }
        public string CEP { get; set; }
    }
}
