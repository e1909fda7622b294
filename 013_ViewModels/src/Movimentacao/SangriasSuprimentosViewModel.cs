/*
 * Lists one Sangria or Suprimento entry with its date, value and financial account, in raw and
 * formatted form.
 */
using System;

namespace ViewModels.Movimentacao
{
    public class SangriasSuprimentosViewModel
    {
        public long ID { get; set; }

        public DateTime Data { get; set; }

        public decimal Valor { get; set; }

        public string ContaFinanceira { get; set; }

        public string DataFormatada
        {
            get
            {
                return this.Data.ToString("dd/MM/yyyy HH:mm");
            }
        }

        public string ValorFormatado
        {
            get
            {
                // "N" uses the current culture's default decimal digits and group separator.
                return this.Valor.ToString("N");
            }
        }

        public int ContaFinanceiraID { get; set; }
    }
}
