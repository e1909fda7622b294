/*
 * Plain installment record: day of month, number of days, a due date kept as text, and the
 * installment number and count as bytes.
 */
namespace ViewModels.Financeiro
{
    public class CondicaoPagamentoParcelaModelView
    {
        public int CondicaoPagamentoId { get; set; }

        public int DiaMes { get; set; }

        public int NumeroDias { get; set; }

        public string DataVencimento { get; set; }

        public byte Parcela { get; set; }

        public byte Parcelas { get; set; }
    }
}
