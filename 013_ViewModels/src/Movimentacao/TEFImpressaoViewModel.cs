/*
 * Holds four string arrays, one per print via; none is initialized, so each can be null.
 */
namespace ViewModels.Movimentacao
{
    public class TEFImpressaoViewModel
    {
        public string[] ViaEstabelecimento { get; set; }
        public string[] ViaCliente { get; set; }
        public string[] ViaUnica { get; set; }
        public string[] ViaReduzida { get; set; }
    }
}
