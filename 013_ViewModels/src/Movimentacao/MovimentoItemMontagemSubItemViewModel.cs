/*
 * Names one assembly sub-item by item GUID, display name and outgoing quantity.
 */
namespace ViewModels.Movimentacao
{
    public class MovimentoItemMontagemSubItemViewModel
    {
        public string ItemGUID { get; set; }
        public string NomeExibir { get; set; }
        public decimal QtdeSaida { get; set; }
    }
}
