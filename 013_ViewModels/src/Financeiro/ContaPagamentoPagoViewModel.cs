/*
 * Display row for a paid account: id, three dates, participant, total and amount paid, with a
 * culture short-date or "N" number string for each. Total and ValorPago are independent, and
 * nothing here compares them.
 */
using System;

namespace ViewModels.Financeiro
{
    public class ContaPagamentoPagoViewModel
    {
        public long ID { get; set; }

        public DateTime Emissao { get; set; }

        public DateTime Vencimento { get; set; }

        public DateTime Data { get; set; }

        public string Participante { get; set; }

        public decimal Total { get; set; }

        public decimal ValorPago { get; set; }

        public string EmissaoFormatado => Emissao.ToShortDateString();

        public string VencimentoFormatado => Vencimento.ToShortDateString();

        public string DataFormatado => Data.ToShortDateString();

        public string TotalFormatado => Total.ToString("N");

        public string ValorPagoFormatado => ValorPago.ToString("N");
    }
}
