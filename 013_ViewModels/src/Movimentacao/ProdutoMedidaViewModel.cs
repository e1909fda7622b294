/*
 * Shows one measure option with its key label, quantity, price and total, plus formatted text for
 * each value.
 */
namespace ViewModels.Movimentacao
{
    public class ProdutoMedidaViewModel
    {
        public long ID { get; set; }
        /// <summary>
        /// Prefixes the sequence with F, so TeclaSeq 3 gives "F3"; no range is checked, so 0 gives
        /// "F0".
        /// </summary>
        public string Tecla { get { return "F" + TeclaSeq.ToString(); } }
        public byte TeclaSeq { get; set; }
        public string Medida { get; set; }
        public int MedidaId { get; set; }
        public string MedidaSigla { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Valor { get; set; }
        /// <summary>
        /// Total is stored, not computed from Quantidade and Valor.
        /// </summary>
        public decimal Total { get; set; }

        public string QuantidadeFormatado { get { return Infra.Resource.Monetario.ToIntRoundUp(Quantidade).ToString(); } }
        public string ValorFormatado { get { return Valor.ToString("N"); } }
        public string TotalFormatado { get { return Total.ToString("N"); } }
    }
}
