/*
 * Carries one lot entry for a movement item, keeping manufacture and expiry dates as unparsed
 * strings beside a decimal quantity.
 */
namespace ViewModels.Movimentacao
{
    public class MovimentoItemLoteViewModel
    {
        public string GUID { get; set; }
        public string Lote { get; set; }
        public string Fabricacao { get; set; }
        public string Serie { get; set; }
        public string DataVencimento { get; set; }
        public decimal Qtde { get; set; }
    }
}
