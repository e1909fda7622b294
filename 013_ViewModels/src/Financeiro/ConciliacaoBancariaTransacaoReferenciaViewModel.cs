/*
 * Links one reconciliation transaction reference to an amount and, through two nullable ids, to an
 * account, a transfer, both or neither; nothing here enforces which.
 */
namespace ViewModels.Financeiro
{
    public class ConciliacaoBancariaTransacaoReferenciaViewModel
    {
        public long ConcilicaoBancariaTransacaoReferenciaID { get; set; }

        public decimal Valor { get; set; }

        public long? ContaID { get; set; }

        public long? TransferenciaID { get; set; }

        public string ValorFormatado
        {
            get { return Valor.ToString("N"); }
        }
    }
}
