/*
 * Carries one credit card's data to a view. The plain properties are stored values set by the
 * caller. The read-only *Formatado properties turn the stored dates and decimals into display text
 * on every read, so they always match the current values and need no refresh.
 */
using System;

namespace ViewModels.Financeiro
{
    public class CartaoCreditoViewModel
    {
        public long ID { get; set; }
        public DateTime Inclusao { get; set; }
        public string Nome { get; set; }
        public decimal Limite { get; set; }
        /// <summary>
        /// Stored as a byte with no range check here, so a day outside 1–31 is accepted as it is.
        /// </summary>
        public byte DiaFechamento { get; set; }
        public byte DiaPagamento { get; set; }
        /// <summary>
        /// Bandeira and BandeiraNome are set separately, and nothing here keeps the name in step
        /// with the code.
        /// </summary>
        public byte Bandeira { get; set; }
        public string BandeiraNome { get; set; }
        public decimal ValorFaturaAnterior { get; set; }
        public decimal ValorTotal { get; set; }
        public decimal ValorTotalContas { get; set; }
        public decimal Percentual { get; set; }
        public bool FaturaFechado { get; set; }

        public string InclusaoFormatado
        {
            // Uses a 24-hour clock with minutes and no seconds; the slashes become the current
            // culture's date separator.
            get { return Inclusao.ToString("dd/MM/yyyy HH:mm"); }
        }

        public string ValorFaturaAnteriorFormatado
        {
            // "N" uses the current culture's grouping and default decimals, e.g. 1234.5 gives
            // 1,234.50 under en-US and 1.234,50 under pt-BR.
            get { return ValorFaturaAnterior.ToString("N"); }
        }

        public string ValorTotalFormatado
        {
            get { return ValorTotal.ToString("N"); }
        }

        public string ValorTotalContasFormatado
        {
            get { return ValorTotalContas.ToString("N"); }
        }

        public string PercentualFormatado
        {
            get { return Percentual.ToString("N"); }
        }

        public string LimiteFormatado
        {
            get { return Limite.ToString("N"); }
        }
    }
}
