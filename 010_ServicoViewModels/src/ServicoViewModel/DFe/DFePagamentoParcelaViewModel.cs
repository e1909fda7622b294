/*
 * One payment parcel: an int number, a DateTime due date and a decimal amount, held in
 * DFePagamentoViewModel.Parcelas.
 */
using System;

namespace ServicoViewModel.DFe {
    public class DFePagamentoParcelaViewModel  {
        public int Parcela { get; set; }
        public DateTime Vencimento { get; set; }
        public decimal Valor { get; set; }
    }
}
