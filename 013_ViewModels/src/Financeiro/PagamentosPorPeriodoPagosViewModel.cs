/*
 * Pairs a type with its paid total for a period.
 */
namespace ViewModels.Financeiro
{
    public class PagamentosPorPeriodoPagosViewModel
    {
        public byte Tipo { get; set; }
        public decimal Total { get; set; }
    }
}
