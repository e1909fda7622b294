/*
 * Holds one dated row of the direct cash-flow report: overdue and running amounts, amounts to
 * receive and to pay, amounts received and paid, and the balance. Each amount has matching
 * culture-formatted display text.
 */
using System;

namespace ViewModels.Financeiro
{
    public class FluxoCaixaModeloDiretoViewModel
    {
        public DateTime Data { get; set; }
        public string DataFormatado { get { return Data.ToShortDateString(); } }

        public decimal Vencidos { get; set; }
        public string VencidosFormatado { get { return Vencidos.ToString("N"); } }

        public decimal Acumulados { get; set; }
        public string AcumuladosFormatado { get { return Acumulados.ToString("N"); } }

        public decimal AReceber { get; set; }
        public string AReceberFormatado { get { return AReceber.ToString("N"); } }

        public decimal APagar { get; set; }
        public string APagarFormatado { get { return APagar.ToString("N"); } }

        public decimal Recebidos { get; set; }
        public string RecebidosFormatado { get { return Recebidos.ToString("N"); } }

        public decimal Pagos { get; set; }
        public string PagosFormatado { get { return Pagos.ToString("N"); } }

        /// <summary>
        /// Saldo is stored as given rather than worked out from the other amounts in this row.
        /// </summary>
        public decimal Saldo { get; set; }
        public string SaldoFormatado { get { return Saldo.ToString("N"); } }
    }
}
