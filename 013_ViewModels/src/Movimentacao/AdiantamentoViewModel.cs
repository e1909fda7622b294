/*
 * Carries an advance payment entry plus the order totals and derives what is still owed: Total
 * minus PagoAteMomento, floored at zero. Total 100 with 30 paid gives 70; with 120 paid it gives
 * 0.
 */
using System;

namespace ViewModels.Movimentacao
{
    public class AdiantamentoViewModel
    {
        public Guid Guid { get; set; }
        public string Atendimento { get; set; }
        public string FormaPagamentoNome { get; set; }
        public string Observacao { get; set; }
        public decimal Valor { get; set; }
        public decimal Total { get; set; }
        public decimal PagoAteMomento { get; set; }
        public decimal FaltaPagar
        {
            get
            {
                if(this.PagoAteMomento > this.Total)
                {
                    return 0;
                }
                else
                {
                    return this.Total - this.PagoAteMomento;
                }
            }
        }
    }
}
