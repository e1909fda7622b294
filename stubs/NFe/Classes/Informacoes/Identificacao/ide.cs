// Stand-in for NFe.Classes.Informacoes.Identificacao.ide of the NF-e class library (not served by
// any package registry): the identification group, with the members this program reads.
using DFe.Classes.Flags;

namespace NFe.Classes.Informacoes.Identificacao
{
    public class ide
    {
        public int serie { get; set; }

        public long nNF { get; set; }

        public TipoAmbiente tpAmb { get; set; }
    }
}
