// Stand-in for NFe.Classes.Informacoes.infNFe of the NF-e class library: its recipient group.
using NFe.Classes.Informacoes.Destinatario;

namespace NFe.Classes.Informacoes
{
    public partial class infNFe
    {
        public dest dest { get; set; }
    }
}
